namespace com.pelvevel.biz.search
{
    public static class CatalogConstants
    {
        public const string BACKUPTIME = "BACKUPTIME";
        public const string CI_STATE_FIELD = "CI_STATE_FIELD";
        public const string CV_OBJECT_GUID_FIELD = "CV_OBJECT_GUID_FIELD";
        public const string SIZEINKB = "SIZEINKB";
        public const string STATSINFO_SUM = "STATSINFO_SUM";
        public const string STATSINFO_COUNT = "STATSINFO_COUNT";
        public const string STATSINFO_DESC = "STATSINFO_DESC";
        public const string APPIDQUERY = "APPIDQUERY";
        public const string IS_VISIBLE = "IS_VISIBLE";
        public const string TRUEBOOL = "TRUEBOOL";
        public const string RETENTION_TYPE_FIELD = "RETENTION_TYPE_FIELD";
    }
}
