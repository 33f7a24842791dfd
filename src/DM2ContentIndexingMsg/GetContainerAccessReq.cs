namespace DM2ContentIndexingMsg
{
    public class GetContainerAccessReq
    {
        public global::DM2ContentIndexingDataContract.Container_Access accessType;
        public int ccn;
        public int containerType;
        public int ownerType;
        public UserInfo userInfo;
    }
}
