namespace AppMsg
{
    public class ComplianceAppImportSettings
    {
    }
}
