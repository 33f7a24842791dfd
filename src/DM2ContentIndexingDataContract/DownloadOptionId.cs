/*
 * Has a single download option id, DownloadLink, valued zero.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DownloadOptionId
    {
        DownloadLink
    }
}
