/*
 * Returns a client id and a content indexing path string.
 */
namespace DM2ContentIndexingMsg
{
    public class GetBrowseIndexingPathResp
    {
        public int ClientID;
        public string contentIndexingPath;
    }
}
