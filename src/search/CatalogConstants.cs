/*
 * Several names repeat ContentIndexFields text (APPIDQUERY as APPID, CI_STATE_FIELD as CISTATE,
 * and IS_VISIBLE), so either class can name the same field. The STATSINFO_ values are lowercase,
 * unlike the uppercase field names, and TRUEBOOL is lowercase "true".
 */
namespace com.pelvevel.biz.search
{
    /// <summary>Index fields and stats names of the catalog (Dynamics 365) index.</summary>
    public static class CatalogConstants
    {
        public const string BACKUPTIME = "BACKUPTIME";
        public const string CI_STATE_FIELD = "CISTATE";
        public const string CV_OBJECT_GUID_FIELD = "CV_OBJECT_GUID";
        public const string SIZEINKB = "SIZEINKB";
        public const string STATSINFO_SUM = "sum";
        public const string STATSINFO_COUNT = "count";
        public const string STATSINFO_DESC = "desc";
        public const string APPIDQUERY = "APPID";
        public const string IS_VISIBLE = "IS_VISIBLE";
        public const string TRUEBOOL = "true";
        public const string RETENTION_TYPE_FIELD = "RETENTION_TYPE";
    }
}
