/*
 * Mailbox name and SMTP address, each beside an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class MbxInfo
    {
        public bool isnameSet, issmtpAddressSet;
        public string name, smtpAddress;
    }
}
