/*
 * Aggregate figures count, sum and max; each is nullable, so any may be absent.
 */
namespace databrowseMsg
{
    public class Statistics
    {
        public long? count;
        public double? sum, max;
    }
}
