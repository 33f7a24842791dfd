/*
 * Holds the email fields of a search result: sender and recipients both as plain strings and in
 * SMTP form, an HTML recipient string, subject, conversation topic, category, mailbox and owner,
 * attachment and link strings, flags for attachments and migration, and importance, import status,
 * message flags and modified time as integers.
 */
namespace DM2ContentIndexingDataContract
{
    public class GEMailResult
    {
        public string attachedTo;
        public string attachmentName;
        public string attachments;
        public string bcc;
        public string category;
        public string cc;
        public string convtopic;
        public string dataGUID;
        public string entryId;
        public string from;
        public bool hasAnyAttach;
        public bool hasAttach;
        public int importStatus;
        public int importance;
        public string linkOwners;
        public string links;
        public string mailBox;
        public int messageFlags;
        public bool migrated;
        public int msgModifiedTime;
        public string owner;
        public string smtpBCC;
        public string smtpCC;
        public string smtpFrom;
        public string smtpTo;
        public string subject;
        public string to;
        public string toHTML;
    }
}
