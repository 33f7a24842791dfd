/*
 * Browse options: the unsigned commCellId and a backup set entity.
 */
namespace TMMsgMsg
{
    public class BrowseOption
    {
        public uint commCellId;
        public CvEntitiesMsg.BackupSetEntity backupset;
    }
}
