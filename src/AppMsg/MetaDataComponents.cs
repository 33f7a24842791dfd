/*
 * Names metadata fields as string constants whose values match their own identifiers letter for
 * letter, for example FILE_NAME holds "FILE_NAME".
 */
namespace AppMsg
{
    public static class MetaDataComponents
    {
        /// <summary>
        /// As const fields these strings are copied into each referencing assembly at compile time,
        /// so changing a value needs those assemblies rebuilt.
        /// </summary>
        public const string APPID = "APPID";
        public const string BACKUPTIME = "BACKUPTIME";
        public const string CACHING_TIME = "CACHING_TIME";
        public const string CISTATE = "CISTATE";
        public const string CI_URL = "CI_URL";
        public const string CONTENTID = "CONTENTID";
        public const string DATE_DELETED = "DATE_DELETED";
        public const string DELETION_SEED = "DELETION_SEED";
        public const string EXPIRY_DATE = "EXPIRY_DATE";
        public const string EXTRACTING_AT = "EXTRACTING_AT";
        public const string FILE_ACCESSEDTIME = "FILE_ACCESSEDTIME";
        public const string FILE_CHANGE_TIME = "FILE_CHANGE_TIME";
        public const string FILE_CREATEDTIME = "FILE_CREATEDTIME";
        public const string FILE_FOLDER = "FILE_FOLDER";
        public const string FILE_FOLDER_SORT = "FILE_FOLDER_SORT";
        public const string FILE_NAME = "FILE_NAME";
        public const string FILE_NAME_STRING = "FILE_NAME_STRING";
        public const string MODIFIEDTIME = "MODIFIEDTIME";
        public const string PARENT_GUID = "PARENT_GUID";
        public const string TRANS_CLIENT_ID = "TRANS_CLIENT_ID";
        public const string VTIME_SEC = "VTIME_SEC";
    }
}
