namespace AppMsg
{
    public class AuditEvMessageContainerListXML
    {
    }
}
