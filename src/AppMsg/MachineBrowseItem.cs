/*
 * One browse result: name, full path, file type, size and utime.
 */
namespace AppMsg
{
    public class MachineBrowseItem
    {
        public string name;
        public string fullPath;
        public ulong fileType;
        public long fileSize;
        public ulong utime;
    }
}
