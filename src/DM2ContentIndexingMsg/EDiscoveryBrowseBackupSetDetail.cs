/*
 * Describes a backup set by id, name and instance, with its subclient list and a separate
 * specified flag for that list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseBackupSetDetail
    {
        public int backupsetId;
        public string backupsetName;
        public int instanceId;
        public List<EDiscoveryBrowseSubClientDetail> subClients;
        public bool subClientsFieldSpecified;
    }
}
