namespace AppMsg
{
    public class MetricsBackupSet
    {
    }
}
