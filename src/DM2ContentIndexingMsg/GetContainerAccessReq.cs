/*
 * Describes a container access query: access type, owner type, container type, ccn and user.
 */
namespace DM2ContentIndexingMsg
{
    public class GetContainerAccessReq
    {
        public global::DM2ContentIndexingDataContract.Container_Access accessType;
        public int ccn;
        public int containerType;
        public global::DM2ContentIndexingDataContract.DM2OwnerType ownerType;
        public UserInfo userInfo;
    }
}
