using System.Collections.Generic;
using CvEntitiesMsg;

namespace com.pelvevel.biz.Ediscovery
{
    // Browse service for SharePoint data sources: the backup sets of a SharePoint client (application 78) and their subclients.
    internal class EDiscoverySharepointBrowseService : EDiscoveryCAppsBrowseService
    {
        private readonly bool _filterBackupSets;

        public event SharepointV2EventHandler SharepointV2Browse;

        public EDiscoverySharepointBrowseService(UserEntity currentLoggedInUser, int localeId) : this(currentLoggedInUser, localeId, true)
        {
        }

        // filterBackupSets false keeps the backup sets generated for e-discovery users in the list (the SharePoint data source looks its own up there).
        public EDiscoverySharepointBrowseService(UserEntity currentLoggedInUser, int localeId, bool filterBackupSets) : base(currentLoggedInUser, localeId)
        {
            applicationId = 78;
            applicationTypeIds = new List<int>() { applicationId };
            _filterBackupSets = filterBackupSets;
        }

        protected override bool EnableFilterBackupSet()
        {
            return _filterBackupSets;
        }

        protected override bool IsSubContentBrowse()
        {
            return false;
        }

        // Browsing stops at subclients, so backup set content is never browsed.
        protected override databrowseDataContract.BrowseRequest BuildBrowseRequest(bool isSubContentBrowse) => throw new System.NotSupportedException("Content browse is not supported for SharePoint");

        protected override bool CheckValidResponse(databrowseDataContract.BrowseResponseList responseList) => throw new System.NotSupportedException();

        protected override void BuildBrowseResp(databrowseDataContract.BrowseResponseList responseList) => throw new System.NotSupportedException();
    }
}
