/*
 * One browsed entry: its content text, a directory flag and its modified time.
 */
namespace NASMsg
{
    public class NccMA_BrowseContent
    {
        public string content;
        public bool isDirectory;
        public ulong modifiedTime;
    }
}
