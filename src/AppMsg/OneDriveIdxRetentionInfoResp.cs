/*
 * Holds a subclient's OneDrive retention lists, one per policy.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class OneDriveIdxRetentionInfoResp
    {
        public CvEntitiesMsg.SubClientEntity subclient;
        public List<OneDriveIdxRetentionInfo> objectLists;
    }
}
