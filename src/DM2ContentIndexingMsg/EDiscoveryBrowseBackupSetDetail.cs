using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseBackupSetDetail
    {
        public bool subClientsFieldSpecified;
        public int backupsetId;
        public string backupsetName;
        public int instanceId;
        public List<EDiscoveryBrowseSubClientDetail> subClients;
    }
}
