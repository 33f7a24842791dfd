/*
 * Carries one string field, ownerInfo, with no behavior.
 */
namespace DM2ContentIndexingMsg
{
    public class NfsCacheInfo
    {
        public string ownerInfo;
    }
}
