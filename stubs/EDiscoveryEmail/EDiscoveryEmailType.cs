// Stand-in for the e-discovery mailer library's notice types (EDiscoveryEmail.EDiscoveryEmailType).
namespace EDiscoveryEmail
{
    public enum EDiscoveryEmailType
    {
        ReviewAssignedNotice,
        ReviewCompletedNotice,
        SharedLinkAvailableNotice
    }
}
