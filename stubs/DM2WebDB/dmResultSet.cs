// Stand-in for the management server's result-set (saved search items) tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmResultSet
    {
        public enum ERestoreStatus
        {
            e_All_ItemStatus,
            STATUS_FAILED,
            COMPLETE,
            NOT_STARTED
        }

        public enum Columns
        {
            OREG_FILE_PATH,
            Afileid,
            AFileoffset,
            Commcellnumber,
            TurboGUID,
            Path,
            r_xml,
            r_itemID,
            ItemLevelComments,
            ItemReviewAttribute,
            RestoreStatus,
            resultItem,
            U_LAST_UPDATED,
            ID,
            APP_TYPE,
            AFILEID,
            AFILE_OFFSET,
            COMMCELL_ID,
            DOCUMENT_ID,
            TURBO_GUID,
            Tag,
            RESTORE_STATUS,
            DIRECTORY_MODTIME,
            ATTRIBUTE,
            INFO,
            ResultItemID,
            CommCellID,
            AFileId,
            AFileOffset,
            AFileLength,
            AppType,
            SizeKb,
            ModifiedTime,
            JobId,
            CompleteData,
            SmtpFrom,
            SmtpTo,
            SmtpCC,
            SmtpBcc,
            FilePath,
            DocId,
            ClientId,
            MetaData,
            MailBox,
            FromAddress,
            FolderPath,
            TurboGuid,
            SearchText,
            SearchLookupStatus,
            AppId,
            Attribute
        }

        public enum MetaDataColumns
        {
            COMMENT
        }

        public enum HasAttributes
        {
            ADMIN,
            ENCODE_FILEPATH
        }

        public enum GroupAndFilterColumns
        {
            TAG_ID
        }
    }
}
