namespace AppMsg
{
    public class IdxRetentionInfo
    {
    }
}
