/*
 * Holds the eDiscovery permissions for the data analytics app as enum values.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class AddMAUtil
    {
        public enum EDiscoveryPermission
        {
            SET_SCOPE_FOR_DATA_ANALYTICS_APP,
            CAN_USE_DATA_ANALYTICS_APP
        }
    }
}
