/*
 * Holds browse results in four slots, three EDiscoveryBrowseFSClientDetail values and one
 * MachineBrowseResp; only fsBackup has a paired flag.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseDetaiInfo
    {
        public EDiscoveryBrowseFSClientDetail appsSet;
        public EDiscoveryBrowseFSClientDetail fsBackup;
        public bool fsBackupFieldSpecified;
        public EDiscoveryBrowseFSClientDetail fsContentIndex;
        public global::AppMsg.MachineBrowseResp fsLocal;
    }
}
