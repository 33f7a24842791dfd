/*
 * What to collect: nothing (0) or NTFS file SACLs (1).
 */
namespace TMMsgMsg
{
    public enum CollectInfo
    {
        CT_NONE = 0,
        CT_FILE_NTFS_SACL = 1
    }
}
