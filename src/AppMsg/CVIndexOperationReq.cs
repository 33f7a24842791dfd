namespace AppMsg
{
    public class CVIndexOperationReq
    {
    }
}
