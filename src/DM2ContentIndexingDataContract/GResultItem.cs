/*
 * Describes one search result item: aFile id, offset and length, the job, client, commcell and
 * cloud ids, paths and names, times as longs, size in KB, rank, restore and pruning status, plus
 * app-specific data, metadata, custom properties and a share folder.
 */
namespace DM2ContentIndexingDataContract
{
    public class GResultItem
    {
        public long aFileId;
        public long aFileLength;
        public long aFileOffset;
        public int appId;
        public GAppSpecificResult appSpecific;
        public int appType;
        public long backupTime;
        public long ciJobId;
        public int clientId;
        public string clientName;
        public int cloudId;
        public int commcellNo;
        public NameValueMaps customProperties;
        public int dataSourceId;
        public int dataType;
        public string docVector;
        public string documentId;
        public string entity;
        public string fileName;
        public string filePath;
        public string folderPath;
        public long itemAddedTime;
        public string itemHash;
        public long jobId;
        public bool mediaIsPruned;
        public GResultItemMetaData metaData;
        public string MIMEType;
        public long modifiedTime;
        public double rank;
        public int restoreStatus;
        public string ResultItemID;
        public ShareFolder shareFolder;
        public long sizeKB;
        public string turboGuid;
        public string viewsourceurl;

        /// <summary>
        /// Formats six fields into one bracketed line. For example documentId d1, commcellNo 2,
        /// jobId 30, aFileId 4, aFileOffset 512 and a null filePath give "documentId:[d1],
        /// commcellNo:[2], jobId:[30], aFileId:[4], aFileOffset:[512], filePath:[]", since
        /// string.Format writes a null argument as empty.
        /// </summary>
        public string ToLogString()
        {
            return string.Format("documentId:[{0}], commcellNo:[{1}], jobId:[{2}], aFileId:[{3}], aFileOffset:[{4}], filePath:[{5}]",
                documentId, commcellNo, jobId, aFileId, aFileOffset, filePath);
        }
    }
}
