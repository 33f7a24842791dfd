namespace AppMsg
{
    public class IdxRetentionReq
    {
    }
}
