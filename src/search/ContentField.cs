namespace com.pelvevel.biz.search
{
    public static class ContentField
    {
        public const string CISTATE = "CISTATE";
        public const string DELETION_SEED = "DELETION_SEED";
        public const string DATE_DELETED = "DATE_DELETED";
        public const string CONTENTID = "CONTENTID";
        public const string CONTENT_HASH = "CONTENT_HASH";
    }
}
