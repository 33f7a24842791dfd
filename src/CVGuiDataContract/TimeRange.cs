/*
 * Bounds a range with two long values, fromTime and toTime.
 */
namespace CVGuiDataContract
{
    public class TimeRange
    {
        public long fromTime;
        public long toTime;
    }
}
