namespace AppMsg
{
    public class EntityAuditDetail
    {
    }
}
