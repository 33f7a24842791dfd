/*
 * Named verbosity levels for index logging, declared out of numeric order.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public enum IndexLogLevel
    {
        Verbose = 10,
        Information = 1,
        Debug = 5,
        Detailed = 7,
        Trace = 20
    }
}
