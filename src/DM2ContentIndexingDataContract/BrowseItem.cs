namespace DM2ContentIndexingDataContract
{
    public class BrowseItem
    {
        public string name;
        public string fullPath;
        public ulong fileType;
        public long fileSize;
        public ulong utime;
    }
}
