namespace AppMsg
{
    public class GenericActivateSummary
    {
    }
}
