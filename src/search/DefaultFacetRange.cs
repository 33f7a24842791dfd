using System;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// The default facet ranges: modified time from the last day to older than a year (start, end),
    /// and size in KB from under 1 MB to over 1 GB (low, high).
    /// </summary>
    public static class DefaultFacetRange
    {
        public static readonly DateTime[] MTM_RANGE1 = { DateTime.Now.AddDays(-1), DateTime.Now };
        public static readonly DateTime[] MTM_RANGE2 = { DateTime.Now.AddDays(-7), DateTime.Now.AddDays(-1) };
        public static readonly DateTime[] MTM_RANGE3 = { DateTime.Now.AddMonths(-1), DateTime.Now.AddDays(-7) };
        public static readonly DateTime[] MTM_RANGE4 = { DateTime.Now.AddYears(-1), DateTime.Now.AddMonths(-1) };
        public static readonly DateTime[] MTM_RANGE5 = { DateTime.MinValue, DateTime.Now.AddYears(-1) };

        public static readonly long[] SIZE_RANGE1 = { 0, 1024 };
        public static readonly long[] SIZE_RANGE2 = { 1024, 10240 };
        public static readonly long[] SIZE_RANGE3 = { 10240, 1048576 };
        public static readonly long[] SIZE_RANGE4 = { 1048576, long.MaxValue };
    }
}
