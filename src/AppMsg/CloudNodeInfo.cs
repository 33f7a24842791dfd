namespace AppMsg
{
    public class CloudNodeInfo
    {
    }
}
