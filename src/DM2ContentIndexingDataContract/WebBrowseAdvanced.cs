/*
 * Browse options: source path, copy precedence, and flags for volumes-only, image browsing, aged
 * data and exact index.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebBrowseAdvanced
    {
        public bool browseOnlyVolumes;
        public int copyPrecedence;
        public bool imageBrowsing;
        public bool includeAgedData;
        public string srcPath;
        public bool useExactIndex;
    }
}
