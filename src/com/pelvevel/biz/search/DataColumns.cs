/*
 * Each value repeats its constant's name exactly, case included, so a constant's name shows the
 * field string it sends to the index.
 */
namespace com.pelvevel.biz.search
{
    // Names of the index fields the search classes query, sort and update; each constant is the field's name.
    public static class DataColumns
    {
        /// <summary>
        /// SearchUtils.getValueTypeForField types a field whose name ends in "ID", in any case, as
        /// a number and all others as strings, so AFILEID, APPID, CONTENTID, JOBID and
        /// TRANS_CLIENT_ID are matched as numbers.
        /// </summary>
        public const string AFILEID = "AFILEID";
        public const string AFILEOFFSET = "AFILEOFFSET";
        public const string APPID = "APPID";
        public const string BACKUPTIME = "BACKUPTIME";
        public const string CISTATE = "CISTATE";
        public const string COMMCELLNO = "COMMCELLNO";
        public const string CONTENTID = "CONTENTID";
        public const string CVSTUB = "CVSTUB";
        public const string CV_OBJECT_GUID = "CV_OBJECT_GUID";
        public const string CV_TURBO_GUID = "CV_TURBO_GUID";
        public const string DATA_TYPE = "DATA_TYPE";
        public const string DATE_DELETED = "DATE_DELETED";
        public const string DELETION_SEED = "DELETION_SEED";
        public const string FAST_URL = "FAST_URL";
        public const string FILE_FOLDER = "FILE_FOLDER";
        public const string FILE_NAME = "FILE_NAME";
        public const string IS_VISIBLE = "IS_VISIBLE";
        /// <summary>
        /// Mixed-case names such as IdxFlags, ObjectType and Version keep that case in their values
        /// too; upper-casing a value would change the field name sent.
        /// </summary>
        public const string IdxFlags = "IdxFlags";
        public const string IdxMetaData = "IdxMetaData";
        public const string JOBID = "JOBID";
        public const string MODIFIEDTIME = "MODIFIEDTIME";
        public const string ObjectType = "ObjectType";
        public const string OwnerName = "OwnerName";
        public const string PARENT_GUID = "PARENT_GUID";
        public const string SIZEINKB = "SIZEINKB";
        public const string SIZE_ON_DISK = "SIZE_ON_DISK";
        public const string SPObjectURL = "SPObjectURL";
        public const string SPWebGUID = "SPWebGUID";
        public const string SRC_APP_GUID = "SRC_APP_GUID";
        public const string TRANS_CLIENT_ID = "TRANS_CLIENT_ID";
        public const string Version = "Version";
    }
}
