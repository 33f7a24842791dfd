/*
 * Debug levels of the managed logger: initial 1, normal 2, detailed 5.
 */
namespace logfilelib
{
    public static class ManagedLogger
    {
        public enum E_DEBUGLEVEL
        {
            E_SEV_INITIAL = 1,
            E_SEV_NORMAL = 2,
            E_SEV_DETAILED = 5
        }
    }
}
