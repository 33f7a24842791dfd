namespace DM2ContentIndexingMsg
{
    public enum CloudSourceType
    {
        DATA_ANALYTICS_FILE_SYSTEM,
        Default,
        Exchange,
        FSCrawl,
        File,
        NFS,
        NONE,
        VirtualMachine
    }
}
