/*
 * A plain data holder that ValidateInput fills with the arch-group lookup results and the
 * CvSolrCloud flag.
 */
namespace com.pelvevel.biz.cloud
{
    public class IndexServerArchGroupDetails
    {
        public int maClientId = 0;
        public int indexServerClientId = 0;
        public int isRoleConfigured = 0;
        public int indexServerCloudId = 0;
        public int errorCode = 0;
        public bool bEnableCvSolrCloud = false;
        public string errorString;
    }
}
