using System.Collections.Concurrent;
using System.Collections.Generic;

namespace com.pelvevel.biz.CentralIndex
{
    public static class BlockingCollectionExtensions
    {
        /// <summary>
        /// A partitioner that hands each worker one item at a time from the consuming enumerable, so
        /// parallel loops neither buffer items ahead nor end before CompleteAdding.
        /// </summary>
        public static Partitioner<T> GetConsumingPartitioner<T>(this BlockingCollection<T> collection)
        {
            return Partitioner.Create(collection.GetConsumingEnumerable(), EnumerablePartitionerOptions.NoBuffering);
        }
    }
}
