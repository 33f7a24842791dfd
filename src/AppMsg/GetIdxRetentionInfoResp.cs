namespace AppMsg
{
    public class GetIdxRetentionInfoResp
    {
    }
}
