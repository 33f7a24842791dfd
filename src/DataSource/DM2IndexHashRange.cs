using System.Collections.Generic;

namespace com.pelvevel.biz.DataSource
{
    public static class DM2IndexHashRange
    {
        /// <summary>
        /// Splits the 32-bit document hash space into equal ranges, one per shard in order, each
        /// as "start-end" in hex (for example 80000000-ffffffff,0-7fffffff for two).
        /// </summary>
        public static List<string> GetPartitions(int partitions)
        {
            List<string> ranges = new List<string>();
            long min = int.MinValue;
            long size = (1L << 32) / partitions;
            for (int i = 0; i < partitions; i++)
            {
                long start = min + i * size;
                long end = i == partitions - 1 ? int.MaxValue : start + size - 1;
                ranges.Add(((uint)(int)start).ToString("x") + "-" + ((uint)(int)end).ToString("x"));
            }
            return ranges;
        }
    }
}
