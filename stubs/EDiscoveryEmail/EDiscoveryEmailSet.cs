// Stand-in for the e-discovery mailer library's mail entry (EDiscoveryEmail.EDiscoveryEmailSet): which notice goes to whom.
namespace EDiscoveryEmail
{
    public class EDiscoveryEmailSet
    {
        public EDiscoveryEmailType emailType;
        public int sendToUserId;
        public int sendCcUserId;
        public string alternateSendToUserEmail;
        public string shareLink;
    }
}
