/*
 * Configures the shared tag-based retention for Exchange retention tags: the constructor sets the
 * advanced retention type, the cache key, the tag GUID sent to the commserv DB lookup, and the
 * index field that stores each message's tags.
 */
using System;
using System.Collections.Generic;
using DM2WebLib.DM2Cache;
using DM2WebDB;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{   
    public class ExchangeRetentionWithRetentionTag : ExchangeRetentionWithTags
    {
        public ExchangeRetentionWithRetentionTag(Int32 apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer) : base(apid, listOfCIServer) {

            /// default retentionType 
            advancedRetentionType = BaseExchangeRetention.AdvacnedRetentionType.EXCHANGE_RETENTION_TAGS;
            cacheConst = "ExchangeRetentionTags";
            tagGuidConst = "26A29909-9168-405C-B989-92A8EE243D35";
            iProfileTagField = "EXCH_RETENTION_TAGS";
        }
    }
}
