/*
 * Describes a subclient by id and name, with a 64-bit reference time and a mailbox list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseSubClientDetail
    {
        public long referenceTime;
        public int subclientId;
        public string subclientName;
        public List<EUserMailbox> userMailBoxInfo;
    }
}
