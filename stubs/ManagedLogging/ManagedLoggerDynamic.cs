// Stand-in for the managed logging library's logger created at run time (ManagedLogging.ManagedLoggerDynamic).
namespace ManagedLogging
{
    public class ManagedLoggerDynamic : ManagedLogger
    {
    }
}
