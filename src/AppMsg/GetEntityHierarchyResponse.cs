/*
 * Returns generic entities together with a GenericResp error.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetEntityHierarchyResponse
    {
        public GenericResp error;
        public List<CvEntitiesMsg.GenericEntity> entity;
    }
}
