namespace AppMsg
{
    public class CVIndexOperationResp
    {
    }
}
