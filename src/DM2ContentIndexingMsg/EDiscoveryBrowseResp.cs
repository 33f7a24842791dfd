/*
 * Returns browse detail, its separate specified flag and an error.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseResp
    {
        public Error error;
        public EDiscoveryBrowseDetaiInfo itemDetail;
        public bool itemDetailFieldSpecified;
    }
}
