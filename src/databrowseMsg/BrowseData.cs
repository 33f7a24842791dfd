/*
 * One browse entry: path, size, modification time, flags and extra details.
 */
namespace databrowseMsg
{
    public class BrowseData
    {
        public string path;
        public long size, modificationTime;
        public BrowseItemFlags flags;
        public BrowseAdvancedData advancedData;
    }
}
