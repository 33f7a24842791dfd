/*
 * Groups the names of index fields that describe an item's content record.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public static class ContentField
        {
            public const string CONTENTID = "CONTENTID";
            public const string PARENT_GUID = "PARENT_GUID";
            public const string CISTATE = "CISTATE";
            /// <summary>
            /// CONTENT_HASH is the only name here with no matching outer Constants field; the rest
            /// repeat outer values such as CONTENTID.
            /// </summary>
            public const string CONTENT_HASH = "CONTENT_HASH";
            public const string DATE_DELETED = "DATE_DELETED";
            public const string DELETION_SEED = "DELETION_SEED";
        }
    }
}
