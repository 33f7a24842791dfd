/*
 * Metadata of a result item: tag id lists kept as strings, a comment, a destination path, and
 * integer erm and legal hold statuses.
 */
namespace DM2ContentIndexingDataContract
{
    public class GResultItemMetaData
    {
        public string DBtagIdList;
        public string comment;
        public string destinationPath;
        public int ermStatus;
        public int legalHoldStatus;
        public string tagIdList;
    }
}
