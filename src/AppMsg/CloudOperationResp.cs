namespace AppMsg
{
    public class CloudOperationResp
    {
    }
}
