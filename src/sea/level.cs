/*
 * Declares DEBUG_L2 = 2 and DEBUG_L3 = 3; the default value 0 names neither.
 */
namespace com.pelvevel.biz.sea
{
    public enum level
    {
        DEBUG_L3 = 3,
        DEBUG_L2 = 2
    }
}
