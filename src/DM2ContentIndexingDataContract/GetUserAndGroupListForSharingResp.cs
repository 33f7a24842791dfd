/*
 * Returns users and groups with their sharing capabilities.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetUserAndGroupListForSharingResp
    {
        public ShareUserAndGroupCapabilityList shareUserAndGroupCapabilityList;
    }
}
