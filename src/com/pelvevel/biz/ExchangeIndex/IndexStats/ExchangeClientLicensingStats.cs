using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    /// <summary>
    /// Info required for licensing
    /// </summary>
    public class LicensingStats
    {
        public ulong subclientId;
        public List<string> fromSmtpListFromIndex;
        public List<string> fromSmtpListFromDB;
    }

    /// <summary>
    /// Identifies email count from unique recipients
    /// </summary>
    public class FromRecipientsAndEmailCnt
    {
        public List<string> fromRecipients;
        public ulong emailCount;

        /// <summary>
        /// The recipient list is created up front, so callers can add to it without a null check.
        /// </summary>
        public FromRecipientsAndEmailCnt()
        {
            fromRecipients = new List<string>();
        }
    }
}
