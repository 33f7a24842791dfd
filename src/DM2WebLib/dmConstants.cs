/*
 * The normal log level is 1, the same fallback getLogLevel uses.
 */
namespace DM2WebLib
{
    public static class dmConstants
    {
        public const int dmLOG_LEVEL_NORMAL = 1;
    }
}
