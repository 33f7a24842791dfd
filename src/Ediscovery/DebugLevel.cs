/*
 * Named log levels; Verbose equals Debug10 and Warn equals Normal.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum DebugLevel
    {
        Debug4 = 4,
        Normal = 1,
        Urgent = 0,
        Debug2 = 2,
        Debug10 = 10,
        Verbose = 10,
        Warn = 1,
        Detailed = 5
    }
}
