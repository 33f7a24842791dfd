/*
 * Pairs a search cloud pool entity with its role infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SolrCloudInfo
    {
        public CvEntitiesMsg.SearchCloudEntity cloudPoolInfo;
        public List<RoleBasedInfo> roles;
    }
}
