/*
 * Carries a single tagName string and no other data.
 */
namespace DM2ContentIndexingMsg
{
    public class RetentionTagInfo
    {
        public string tagName;
    }
}
