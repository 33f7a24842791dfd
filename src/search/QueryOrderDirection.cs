/*
 * Declares one direction, ASC, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum QueryOrderDirection
    {
        ASC
    }
}
