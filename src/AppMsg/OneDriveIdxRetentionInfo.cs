/*
 * Pairs a retention policy with the user GUIDs listed under it.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class OneDriveIdxRetentionInfo
    {
        public IdxRetentionPolicy policy;
        public List<string> userGUIDs;
    }
}
