namespace AppMsg
{
    public class CaseManagerMetrics
    {
    }
}
