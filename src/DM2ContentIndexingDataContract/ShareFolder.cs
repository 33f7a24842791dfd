/*
 * Holds one sync web folder id.
 */
namespace DM2ContentIndexingDataContract
{
    public class ShareFolder
    {
        public int syncWebFolderId;
    }
}
