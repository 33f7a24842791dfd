/*
 * Pairs one CVSearchReq with two separate CVTimeRange values.
 */
namespace DM2ContentIndexingMsg
{
    public class PITCompareSearchReq
    {
        public CVSearchReq searchReq;
        public CVTimeRange timeRange1;
        public CVTimeRange timeRange2;
    }
}
