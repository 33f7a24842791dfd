/*
 * Holds an email's sender, recipient, subject and body as strings.
 */
namespace AppMsg
{
    public class SendEmailReq
    {
        public string fromEmail;
        public string toEmail;
        public string subject;
        public string body;
    }
}
