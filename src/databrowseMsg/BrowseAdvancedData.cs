/*
 * Extra details of a browse entry: archive file, backup job, offset, times, object guid, subclient
 * and index metadata.
 */
namespace databrowseMsg
{
    public class BrowseAdvancedData
    {
        public int archiveFileId;
        public long backupJobId, offset, backupTime, referenceTime;
        public string objectGuid;
        public CvEntitiesMsg.SubClientEntity subclient;
        public IdxMetadataMsg.IdxMetaData browseMetaData;
    }
}
