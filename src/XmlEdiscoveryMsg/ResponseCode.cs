/*
 * Integer codes for eDiscovery failures: too few job permissions, a failed association, and a
 * malformed live request.
 */
namespace XmlEdiscoveryMsg
{
    public static class ResponseCode
    {
        public const int INSUFFICIENT_PERMISSIONS_EDISCVOERY_JOB = 1;
        public const int ED_ASSOCIATION_CREATION_FAILED = 2;
        public const int MALFORMED_LIVE_REQUEST_REREADING_CONFIGURE_DATASOURCE = 3;
    }
}
