namespace TMMsgMsg
{
    public enum BackupLevel
    {
        FULL = 1,
        INCREMENTAL = 2,
        INCR = 2,
        Tm_OnePass = 9
    }
}
