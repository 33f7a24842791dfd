/*
 * Log levels in which DB1 and INFO share the value 1 and DB4 is 4.
 */
namespace com.pelvevel.biz.sea
{
    public enum EvLogLevel
    {
        DB1 = 1,
        DB4 = 4,
        INFO = 1
    }
}
