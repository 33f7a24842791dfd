namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Names the query layer and its callers share: index field names here, enums and lists in the
    /// other parts. It extends the project's constants, so code that reads Constants through this
    /// namespace still finds the project's item states.
    /// </summary>
    public partial class Constants : global::Constants
    {
        /// <summary>
        /// Values of the DATA_TYPE field.
        /// </summary>
        public enum FileFoldersDataTypes
        {
            FileDoc = 1,
            Folder = 2
        }

        public const string SEARCH_CONTENTID = "CONTENTID";
        public const string SEARCH_GUID_FIELD = "CV_OBJECT_GUID";
        public const string SEARCH_PARENT_GUID = "PARENT_GUID";
        public const string SEARCH_TURBOGUID_FIELD = "CV_TURBO_GUID";
        public const string SEARCH_URL_STRING = "CI_URL";
        public const string SEARCH_FILETITLE_STRING = "FILE_NAME";
        public const string SEARCH_FOLDER_NAME_STRING = "FILE_FOLDER";
        public const string SEARCH_DATATYPE_FIELD = "DATA_TYPE";
        public const string SEARCH_APPID_FIELD = "APPID";
        public const string SEARCH_JOBID_FIELD = "JOBID";
        public const string SEARCH_COMMCELLNO_FIELD = "COMMCELLNO";
        public const string SEARCH_CISTATE = "CISTATE";
        public const string SEARCH_CISTATE_STRING = "CISTATE";
        public const string SEARCH_ISVISALBLE_STRING = "IS_VISIBLE";
        public const string SEARCH_DELSEED = "DELETION_SEED";
        public const string SEARCH_TRANS_CLIENT_ID = "TRANS_CLIENT_ID";
        public const string SEARCH_BACKUPTIME = "BACKUPTIME";
        public const string SEARCH_IDX_RETENTION_DAYS_ARG = "IDX_RETENTION_DAYS";
        public const string SEARCH_IDX_RETENTION_GUID_ARG = "IDX_RETENTION_GUID";
        public const string SEARCH_DATE_DELETED = "DATE_DELETED";
        public const string SEARCH_IDXFLAGS = "IDXFLAGS";
        public const string SEARCH_SIZE = "SIZEINKB";
        public const string SEARCH_SIZEONDISK_FIELD = "SIZEONDISK";
        public const string SEARCH_AFILEID = "AFILEID";
        public const string SEARCH_AFILEOFFSET = "AFILEOFFSET";
        public const string SEARCH_OWNER_FIELD = "OWNER";
        public const string SEARCH_OWNERNAME_FIELD = "OWNERNAME";
        public const string SEARCH_RESULT_BACKUPTIME = "BACKUPTIME";
        public const string SEARCH_RESULT_MODIFIEDTIME = "MODIFIEDTIME";
        public const string SEARCH_RESULT_CVSTUB = "CVSTUB";
    }
}
