/*
 * Holds one search item's identifiers: cc numbers, app type and id, search path, archive file id
 * and offset, file name, turboguid, link name, document id and a status.
 */
namespace CVGuiMsg
{
    public class PowerRstSearchItem
    {
        public int ccNumber;
        public int appType, appId, ccId, searchPathId, archiveFileId, status;
        public long archiveFileOffset;
        public string fileName, turboguid, exchLinkName, documentId;

        /// <summary>
        /// Leaves every field at its default, so callers can then set the fields one by one.
        /// </summary>
        public PowerRstSearchItem()
        {
        }

        /// <summary>
        /// The parameters come in a different order from the field declarations and most are ints,
        /// so swapped arguments still compile. status, exchLinkName and documentId stay at 0 or
        /// null.
        /// </summary>
        public PowerRstSearchItem(int searchPathId, int ccId, int ccNumber, int appType, int appId, int archiveFileId, long archiveFileOffset, string fileName, string turboguid)
        {
            this.searchPathId = searchPathId;
            this.ccId = ccId;
            this.ccNumber = ccNumber;
            this.appType = appType;
            this.appId = appId;
            this.archiveFileId = archiveFileId;
            this.archiveFileOffset = archiveFileOffset;
            this.fileName = fileName;
            this.turboguid = turboguid;
        }
    }
}
