namespace AppMsg
{
    public class DCPlatform
    {
    }
}
