/*
 * Combines a browse input with a browse type and a data source type.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseReq
    {
        public EDiscoveryBrowseDetailInput browseItem;
        public EDiscoveryBrowseType browseType;
        public SEDSType datasourceType;
    }
}
