/*
 * Wraps a backup set list with a flag that nothing here ties to the list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseFSClientDetail
    {
        public List<EDiscoveryBrowseBackupSetDetail> backupSets;
        public bool backupSetsFieldSpecified;
    }
}
