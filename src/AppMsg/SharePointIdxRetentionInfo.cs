/*
 * Pairs a retention policy with the SharePoint objects listed under it.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SharePointIdxRetentionInfo
    {
        public IdxRetentionPolicy policy;
        public List<SharePointRetentionObject> spObjects;
    }
}
