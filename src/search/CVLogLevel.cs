/*
 * Declares four explicit levels, 2, 3, 5 and 7, out of numeric order.
 */
namespace com.pelvevel.biz.search
{
    public enum CVLogLevel
    {
        CVDebugLogLevel7 = 7,
        CVDebugLogLevel2 = 2,
        CVDebugLogLevel5 = 5,
        CVDebugLogLevel3 = 3
    }
}
