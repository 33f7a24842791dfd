/*
 * Holds one preference name and its string value for a site mode.
 */
namespace DM2ContentIndexingMsg
{
    public class CustomPrefValue
    {
        public string prefName;
        public string prefValue;
        public SiteMode siteMode;
    }
}
