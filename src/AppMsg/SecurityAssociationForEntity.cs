/*
 * Links users or groups to one set of security association properties.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SecurityAssociationForEntity
    {
        public List<CvEntitiesMsg.GenericEntity> userOrGroup;
        public SecurityAssociationProperties properties;
    }
}
