/*
 * Asks for job statuses, or a kill when isKillRequest is set, with job details, paging, site mode
 * and user.
 */
namespace DM2ContentIndexingDataContract
{
    public class JobStatusRequest
    {
        public bool isKillRequest;
        public JobDetails jobDetails;
        public PagingConfig pagingConfig;
        public SiteMode siteMode;
        public UserInfo userInfo;
    }
}
