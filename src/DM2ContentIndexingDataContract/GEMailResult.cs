namespace DM2ContentIndexingDataContract
{
    public class GEMailResult
    {
        public string attachedTo;
        public string attachmentName;
        public string attachments;
        public string bcc;
        public string cc;
        public string from;
        public string linkOwners;
        public string links;
        public string mailBox;
        public int messageFlags;
        public string owner;
        public string smtpBCC;
        public string smtpCC;
        public string smtpFrom;
        public string smtpTo;
        public string subject;
        public string to;
    }
}
