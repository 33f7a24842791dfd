/*
 * Describes a mailbox by alias, display name, SMTP address and user entity.
 */
namespace DM2ContentIndexingMsg
{
    public class EUserMailbox
    {
        public string aliasName;
        public string displayName;
        public string smtpAdrress;
        public global::CvEntitiesMsg.UserEntity user;
    }
}
