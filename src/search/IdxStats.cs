/*
 * Holds a client's and subclient's index statistics: item counts, content-indexed counts,
 * application size and mailbox GUID.
 */
using System;
using AppMsg;
namespace com.pelvevel.biz.search
{
    public class IdxStats
    {
        public UInt64 clientId;
        public UInt64 subclientId;

        public string mailboxGUID = "";
    
        public long noOfItemsIndexed;
        public long noOfItemsContentIndexed;
        public long applicationSize;
    }
}
