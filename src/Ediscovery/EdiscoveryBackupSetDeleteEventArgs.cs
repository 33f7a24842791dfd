using System;
using System.Linq;


namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Event arguments to delete a backupset
    /// </summary>
    public class EdiscoveryBackupSetDeleteEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Client name to delete backup set from
        /// </summary>
        public String ClientName { get; private set; }

        /// <summary>
        /// Agent to delete backupset from
        /// </summary>
        public String Agent { get; private set; }

        /// <summary>
        /// Backupset name to be deleted
        /// </summary>
        public String BackupSetName { get; private set; }

        /// <summary>
        ///  UserId in which the backupset is to be deleted
        /// </summary>
        public int UserId { get; private set; }

        /// <summary>
        /// LocaleID in which the backupset is to be deleted
        /// </summary>
        public int LocaleId { get; private set; }
        #endregion

        /// <summary>
        /// Delete backupset event arguments
        /// </summary>
        /// <param name="ClientName"></param>
        /// <param name="Agent"></param>
        /// <param name="backupset"></param>
        public EdiscoveryBackupSetDeleteEventArgs(String clientName, String agent, String backupset, int userId, int localeId)
        {
            // Values are stored as given; none is checked for null or empty.
            this.ClientName = clientName;
            this.Agent = agent;
            this.BackupSetName = backupset;
            this.UserId = userId;
            this.LocaleId = localeId;
        }
    }
}
