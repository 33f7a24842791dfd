/*
 * Pairs SharePermissions with an isPermissionSet bool.
 */
namespace DM2ContentIndexingMsg
{
    public class ShareDetails
    {
        public bool isPermissionSet;
        public SharePermissions permissions;
    }
}
