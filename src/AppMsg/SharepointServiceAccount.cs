/*
 * Pairs a service type with the user account credentials for it.
 */
namespace AppMsg
{
    public class SharepointServiceAccount
    {
        public ServiceType serviceType;
        public UserAccountCredentials userAccount;
    }
}
