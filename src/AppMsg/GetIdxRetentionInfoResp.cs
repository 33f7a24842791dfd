/*
 * Bundles retention results for general, SharePoint and OneDrive sources; each part is a separate
 * field left null when unset.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetIdxRetentionInfoResp
    {
        public IdxRetentionInfoResp idxRetentionInfoResp;
        public List<SharePointIdxRetentionInfoResp> spRetentionInfo;
        public List<OneDriveIdxRetentionInfoResp> oneDriveRetentionInfoResp;
    }
}
