/*
 * A generic item identified by an integer id and a name.
 */
namespace DM2ContentIndexingDataContract
{
    public class CommonDataItem
    {
        public int id;
        public string name;
    }
}
