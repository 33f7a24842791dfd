/*
 * Holds an id, a name, a display name and a moniker flag.
 */
namespace DM2ContentIndexingMsg
{
    public class CommonDataItem
    {
        public string displayName;
        public int id;
        public bool isMoniker;
        public string name;
    }
}
