/*
 * Lists two browser kinds: emailbrowser as 0 and filebrowser as 1.
 */
namespace DM2ContentIndexingDataContract
{
    public enum BrowseEntityType
    {
        emailbrowser,
        filebrowser
    }
}
