/*
 * Log severity levels with set values: Error 1, Info 2, Diag4 4, Debug 5.
 */
namespace com.pelvevel.biz.helper
{
    public enum LogSeverity
    {
        Debug = 5,
        Error = 1,
        Info = 2,
        Diag4 = 4
    }
}
