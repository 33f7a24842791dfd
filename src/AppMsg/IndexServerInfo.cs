namespace AppMsg
{
    public class IndexServerInfo
    {
    }
}
