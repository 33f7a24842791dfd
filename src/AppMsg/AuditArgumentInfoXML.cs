namespace AppMsg
{
    public class AuditArgumentInfoXML
    {
    }
}
