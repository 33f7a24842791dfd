/*
 * Declares an enum whose only member, ALLOW_INCLUDED_NAMES, is 0.
 */
namespace com.pelvevel.biz.DM2Audit
{
    public enum SearchHandlerAttribtues
    {
        ALLOW_INCLUDED_NAMES
    }
}
