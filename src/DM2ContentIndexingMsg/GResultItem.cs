/*
 * Describes one search hit with thirty-eight fields: app, client, cloud, job and commcell ids;
 * file name, paths, size, MIME type, times and rank; aFileId with its offset and length; custom
 * properties with a separate set flag; and nested metadata, app-specific, share and cache parts.
 */
namespace DM2ContentIndexingMsg
{
    public class GResultItem
    {
        public long aFileId;
        public long aFileLength;
        public long aFileOffset;
        public int appId;
        public global::DM2ContentIndexingDataContract.GAppSpecificResult appSpecific;
        public int appType;
        /// <summary>
        /// A 32-bit int, unlike the 64-bit modifiedTime, so the two fields do not hold the same
        /// range.
        /// </summary>
        public int backupTime;
        public long ciJobId;
        public int clientId;
        public string clientName;
        public int cloudId;
        public int commcellNo;
        public NameValueMaps customProperties;
        public string cvObjectGuid;
        public int dataType;
        public int dateDeleted;
        public string documentId;
        public string docVector;
        public string dynTeaser;
        public string entity;
        public string fileName;
        public string filePath;
        public string folderPath;
        /// <summary>
        /// Nothing here ties this flag to customProperties; it stays false unless set.
        /// </summary>
        public bool iscustomPropertiesSet;
        public string itemHash;
        public long jobId;
        public global::DM2ContentIndexingDataContract.GResultItemMetaData metaData;
        public string MIMEType;
        public long modifiedTime;
        public NfsCacheInfo nfsCacheInfo;
        public string parentGuid;
        public double rank;
        public int restoreStatus;
        public string ResultItemID;
        public ShareDetails shareDetails;
        /// <summary>
        /// 64-bit here, while DMItemInfo.sizeKB is 32-bit, so copying this value into that one
        /// needs a narrowing cast.
        /// </summary>
        public long sizeKB;
        public string turboGuid;
        public string viewsourceurl;
    }
}
