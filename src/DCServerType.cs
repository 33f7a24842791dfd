/*
 * Declares an enum with a single member whose value is 0.
 */
namespace com.pelvevel.biz
{
    public enum DCServerType
    {
        CS
    }
}
