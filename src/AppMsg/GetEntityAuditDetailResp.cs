namespace AppMsg
{
    public class GetEntityAuditDetailResp
    {
    }
}
