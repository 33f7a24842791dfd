/*
 * CONTENTID has the same text as ContentIndexFields.CONTENTID; both are compile-time constants.
 */
namespace com.pelvevel.biz.search
{
    public static class CentralIndexConstants
    {
        public const string CONTENTID = "CONTENTID";
        public const string DATE_DELETED_FIELD = "DATE_DELETED";
    }
}
