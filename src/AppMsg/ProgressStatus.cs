namespace AppMsg
{
    public class ProgressStatus
    {
    }
}
