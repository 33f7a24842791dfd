/*
 * Describes one store item by id, revision, package and platform ids, and the minimum and maximum
 * CommCellVersion it fits between.
 */
namespace AppMsg
{
    public class StoreItem
    {
        public string id;
        public int revision;
        public int packageId;
        public string name;
        public int platformId;
        public CommCellVersion minCommCellVersion;
        public CommCellVersion maxCommCellVersion;
    }
}
