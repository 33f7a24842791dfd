/*
 * Describes a container: ids, names, GUID, description and comment, owner type and entity type,
 * owner user info, an optional legal hold record, and data source and handler ids. An unset
 * containerType reads as DM2_ENTITY_TYPE_SPOTLIGHT, the zero value, which also equals
 * ContainerType.CT_CASE.
 */
namespace DM2ContentIndexingDataContract
{
    public class Container
    {
        public int attribute;
        public int cloudId;
        public string comment;
        public string containerFullName;
        public string containerGuid;
        public int containerId;
        public string containerName;
        public DM2OwnerType containerOwnerType;
        public DM2EntityType containerType;
        public string description;
        public LegalHold legalHold;
        public UserInfo ownerInfo;
        public int dataSourceId;
        public int handlerId;
        public bool isContainerView;
    }
}
