namespace AppMsg
{
    public class SharepointServiceAccounts
    {
    }
}
