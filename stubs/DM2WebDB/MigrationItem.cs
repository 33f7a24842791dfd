// Stand-in for the management server's container item read for moving into the review-set index.
namespace DM2WebDB
{
    public class MigrationItem
    {
        public string ResultSetId;
        public long ResultSetInfoId;
        public object Item;
    }
}
