// Stand-in for the management server's downloads table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmDownload
    {
        public enum Columns
        {
            FILE_HASH_VALUE,
            ProcessedPath,
            DownloadName,
            DownloadType,
            Destpath,
            ContainerId,
            ReviewSetGuid,
            A_DOWNLOAD_ID,
            downloadStatus,
            downloadProcessId,
            containerGuid,
            DOWNLOAD_STATUS_ID,
            Status,
            Attribute,
            dlsgId,
            RETRY_OPTION,
            DOWNLOAD_ID,
            USERGUID,
            CONTENT_NAME,
            STATUS,
            DownLoadSetID,
            FileType,
            DownLoadID,
            Description,
            DestinationPath,
            CabPath,
            TotalItemsInDownLoad,
            SuccessItemsInDownLoad,
            DownLoadTime,
            FileSizeKB,
            RestoreJobID,
            RetentionDays
        }
    }
}
