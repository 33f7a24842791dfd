/*
 * Mail fields of an item: sender, recipients, subject, attachment list and count.
 */
namespace databrowseMsg
{
    public class ExchangeData
    {
        public string FromRecipientInfo, ToRecipientInfo, ToDisplayName, CCRecipientInfo, BCCRecipientInfo, Subject, AttachmentList;
        public int AttachmentCount;
    }
}
