/*
 * Declares one filter, ReviewsetID, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum FilterConstants
    {
        ReviewsetID
    }
}
