namespace DM2ContentIndexingMsg
{
    public class Container
    {
        public int attribute;
        public int cloudId;
        public string containerFullName;
        public string containerGuid;
        public int containerId;
        public string containerName;
        public global::DM2ContentIndexingDataContract.DM2OwnerType containerOwnerType;
        public int containerType;
        public UserInfo ownerInfo;
    }
}
