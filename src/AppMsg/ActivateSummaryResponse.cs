namespace AppMsg
{
    public class ActivateSummaryResponse
    {
    }
}
