/*
 * Two debug message levels: L3_FINE_LOGIC is 3 and L10_TRACE_SERVICE is 0.
 */
namespace com.pelvevel.biz.sea
{
    public enum DebugMessageLevel
    {
        L3_FINE_LOGIC = 3,
        L10_TRACE_SERVICE = 0
    }
}
