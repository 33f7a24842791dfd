/*
 * Browser kinds; emailbrowser is 0 and the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum BrowseEntityType
    {
        emailbrowser,
        filebrowser
    }
}
