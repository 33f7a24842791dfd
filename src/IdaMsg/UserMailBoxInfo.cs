/*
 * Mailbox details: addresses, names, mailbox type, owning user and last archive job time; the type
 * defaults to 0, shared by USER and Tm_Cv_User.
 */
namespace IdaMsg
{
    public class UserMailBoxInfo
    {
        public string smtpAdrress, displayName, aliasName;
        public bool issmtpAdrressSet, isAutoDiscoveredUser;
        public MailboxType mailBoxType;
        public CvEntitiesMsg.UserEntity user;
        public MailboxJobTime lastArchiveJobRanTime;
    }
}
