/*
 * Configures the shared tag-based retention for AIP tags: the constructor sets the advanced
 * retention type, the cache key, the tag GUID passed to the commserv DB tag lookup, and the index
 * field holding each message's tags, all of which the base class reads.
 */
using System;
using System.Collections.Generic;
using DM2WebLib.DM2Cache;
using DM2WebDB;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{   
    public class ExchangeRetentionWithAIPTag : ExchangeRetentionWithTags
    {
        public ExchangeRetentionWithAIPTag(Int32 apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer) : base(apid, listOfCIServer) {

            /// default retentionType 
            advancedRetentionType = BaseExchangeRetention.AdvacnedRetentionType.AIP_RETENTION_TAGS;
            cacheConst = "ExchangeRetentionAIPTags";
            tagGuidConst = "222CAD52-86D3-4316-889D-2D8804AAF898";
            iProfileTagField = "EXCH_AZURE_RETENTION_TAGS";
        }
    }
}
