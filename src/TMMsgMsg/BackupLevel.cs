/*
 * Backup levels; INCR is a second name for INCREMENTAL, both 1.
 */
namespace TMMsgMsg
{
    public enum BackupLevel
    {
        FULL = 0,
        INCREMENTAL = 1,
        INCR = 1,
        Tm_OnePass = 2
    }
}
