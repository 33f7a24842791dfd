/*
 * Links a user GUID string to one MBDelegate entry.
 */
namespace DM2ContentIndexingMsg
{
    public class MBUserDelegateMap
    {
        public MBDelegate delegateInfo;
        public string userGUID;
    }
}
