/*
 * Wraps a single local path string.
 */
namespace DM2ContentIndexingMsg
{
    public class DownloadPath
    {
        public string localPath;
    }
}
