/*
 * Asks for containers: an optional list, entity type, fetch options, attribute flags, site, user
 * GUID and a table output flag. Unset options read as DMGetEntityOptionsNone, the zero value.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetContainersReq
    {
        public AttributeFlag attribute;
        public List<Container> containers;
        public DM2EntityType entityType;
        public DM2GetEntityOptions getContainerOptions;
        public bool isTableOutput;
        public SiteMode site;
        public string userGuid;
    }
}
