namespace DM2ContentIndexingDataContract
{
    public class JobStatusRequest
    {
        public JobDetails jobDetails;
        public PagingConfig pagingConfig;
        public SiteMode siteMode;
        public UserInfo userInfo;
    }
}
