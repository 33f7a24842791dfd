/*
 * Names the mailbox target of a restore by alias, client id, SMTP address and user name.
 */
namespace CVGuiDataContract
{
    public class RestoreToInBoxReq
    {
        public string aliasName;
        public int clientId;
        public string smtpAddress;
        public string userName;
    }
}
