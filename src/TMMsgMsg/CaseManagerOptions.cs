namespace TMMsgMsg
{
    public class CaseManagerOptions
    {

    }
}
