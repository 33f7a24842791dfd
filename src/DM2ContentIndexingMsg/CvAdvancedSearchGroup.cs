using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CvAdvancedSearchGroup
    {
        public List<CaseInfo> caseList;
        public List<CVSearchGroup> commonFilter;
        public List<CVSearchGroup> customFilter;
        public CVSearchCondition cvSearchCondition;
        public CVSearchKeyword cvSearchKeyword;
        public List<CVDiscoveryFilter> discoveryFilter;
        public List<DomainInfo> domainInfo;
        public List<CVSearchGroup> emailFilter;
        public CVSearchGroup emailSupplementaryGroup;
        public string emailView;
        public List<CVSearchGroup> fileFilter;
        public List<CVGalaxySecurityGroup> galaxyFilter;
        public List<CVGraphSearchGroup> graphFilter;
        public bool isemailViewSet;
        public SearchMode modeOfQuerying;
        public string rawQuery;
    }
}
