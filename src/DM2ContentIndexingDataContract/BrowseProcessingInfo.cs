/*
 * Counts file clients and email contents, each split into a regular total and an archive total.
 */
namespace DM2ContentIndexingDataContract
{
    public class BrowseProcessingInfo
    {
        public int archiveEmailContentsCount;
        public int archiveFileClientsCount;
        public int emailContentsCount;
        public int fileClientsCount;
    }
}
