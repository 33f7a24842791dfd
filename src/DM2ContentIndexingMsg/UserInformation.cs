/*
 * Pairs a user GUID with an AppMsg SecurityEntityType.
 */
namespace DM2ContentIndexingMsg
{
    public class UserInformation
    {
        public global::AppMsg.SecurityEntityType entityType;
        public string userGuid;
    }
}
