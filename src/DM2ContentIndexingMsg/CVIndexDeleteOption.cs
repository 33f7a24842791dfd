/*
 * Delete options: folder delete, prune from source and skip backup delete flags.
 */
namespace DM2ContentIndexingMsg
{
    public class CVIndexDeleteOption
    {
        public bool folderDelete;
        public bool pruneFromSource;
        public bool skipBackupDelete;
    }
}
