/*
 * Lists users for an Exchange subclient; isbackupSetTypeSet is a stored field, not derived from
 * backupSetType.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class ExchSubclientInfo
    {
        public int subclientId;
        public List<CvEntitiesMsg.UserEntity> users;
        public ExchangeOnePassBackupsetType backupSetType;
        public bool isbackupSetTypeSet;
    }
}
