namespace AppMsg
{
    public class SubClientInfo
    {
    }
}
