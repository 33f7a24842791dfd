/*
 * Holds the field names as string constants whose text equals each identifier (APPID is "APPID"),
 * so code and queries spell a field the same way. Because they are const, the values are compiled
 * into callers, which must be rebuilt when one changes.
 */
namespace com.pelvevel.biz.search
{
    /// <summary>Names of the index fields of content-indexed items.</summary>
    public class ContentIndexFields
    {
        /// <summary>
        /// Protected so the class cannot be instantiated but can be inherited, as
        /// ContentIndexConstants.ContentIndexFields does to expose these names again.
        /// </summary>
        protected ContentIndexFields()
        {
        }

        /// <summary>
        /// The text matches CentralIndexConstants.CONTENTID.
        /// </summary>
        public const string CONTENTID = "CONTENTID";
        public const string APPID = "APPID";
        public const string PARENT_GUID = "PARENT_GUID";
        public const string CI_URL = "CI_URL";
        public const string FILE_FOLDER = "FILE_FOLDER";
        public const string FILE_NAME = "FILE_NAME";
        public const string TRANS_CLIENT_ID = "TRANS_CLIENT_ID";
        public const string AFILEID = "AFILEID";
        public const string AFILEOFFSET = "AFILEOFFSET";
        public const string DATA_TYPE = "DATA_TYPE";
        public const string CISTATE = "CISTATE";
        public const string CI_STATUS = "CI_STATUS";
        public const string COMMCELLNO = "COMMCELLNO";
        public const string CV_TURBO_GUID = "CV_TURBO_GUID";
        public const string INHERIT_FROM_PARENT = "INHERIT_FROM_PARENT";
        public const string IS_VISIBLE = "IS_VISIBLE";
        public const string FILE_FOLDER_SORT = "FILE_FOLDER_SORT";
        public const string FILE_FOLDER_PATH_DATATYPE = "FILE_FOLDER_PATH_DATATYPE";
        public const string FILE_PATH_DATATYPE = "FILE_PATH_DATATYPE";
        public const string FILE_FIFO_DATATYPE = "FILE_FIFO_DATATYPE";
        public const string FILE_BLOCK_DEVICE_DATATYPE = "FILE_BLOCK_DEVICE_DATATYPE";
        public const string FILE_CHAR_DEVICE_DATATYPE = "FILE_CHAR_DEVICE_DATATYPE";
    }
}
