/*
 * Holds a subclient's retention lists plus lastAssocId and hasMore; IdxRetentionReq also carries
 * lastAssocId.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class IdxRetentionInfoResp
    {
        public CvEntitiesMsg.SubClientEntity subclient;
        public long lastAssocId;
        public bool hasMore;
        public List<IdxRetentionInfo> objectLists;
    }
}
