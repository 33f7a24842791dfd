namespace AppMsg
{
    public class AuditEvMessageContainerXML
    {
    }
}
