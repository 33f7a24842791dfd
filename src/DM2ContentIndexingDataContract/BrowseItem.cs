/*
 * Names one browsed item and gives its full path.
 */
namespace DM2ContentIndexingDataContract
{
    public class BrowseItem
    {
        public string name;
        public string fullPath;
    }
}
