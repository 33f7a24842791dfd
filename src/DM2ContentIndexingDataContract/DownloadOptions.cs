/*
 * Download settings: a link, folder hierarchy and zipEML flags, and retention in days kept
 * alongside isretentionInDaysSet.
 */
namespace DM2ContentIndexingDataContract
{
    public class DownloadOptions
    {
        public string downloadLink;
        public bool folderHierarchy;
        public bool isretentionInDaysSet;
        public int retentionInDays;
        public bool zipEML;
    }
}
