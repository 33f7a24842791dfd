namespace AppMsg
{
    public class CloudInfo
    {
    }
}
