/*
 * Holds a from and a to time as 64-bit integers; nothing checks their order.
 */
namespace DM2ContentIndexingMsg
{
    public class CVTimeRange
    {
        public long fromTime;
        public long toTime;
    }
}
