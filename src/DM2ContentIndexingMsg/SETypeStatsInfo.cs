/*
 * Counts per SEDSType: active and inactive as ints, total documents and bytes as longs.
 */
namespace DM2ContentIndexingMsg
{
    public class SETypeStatsInfo
    {
        public int active;
        public int inactive;
        public long totalDocs;
        public long totalSizeInBytes;
        public SEDSType type;
    }
}
