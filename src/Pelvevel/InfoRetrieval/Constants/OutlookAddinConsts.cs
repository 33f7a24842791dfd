/*
 * Sync protocol versions; SYNC_V2 is an alias equal to V2, which has the value 2.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public static class OutlookAddinConsts
        {
            public enum SyncVersion
            {
                V1 = 1,
                V2 = 2,
                SYNC_V2 = V2
            }
        }
    }
}
