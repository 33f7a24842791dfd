/*
 * The protected constructor allows subclasses such as DM2_CIConstants but no direct instances; the
 * nested ContentIndexFields inherits the top-level field names.
 */
namespace com.pelvevel.biz.search
{
    public class ContentIndexConstants
    {
        public const string CI_STATE_SUCCESS_EDGE = "1";

        protected ContentIndexConstants()
        {
        }

        public class ContentIndexFields : global::com.pelvevel.biz.search.ContentIndexFields
        {
        }
    }
}
