/*
 * Three long counters: indexed items, content-indexed items and application size.
 */
namespace IndexingMsg
{
    public class Stats
    {
        public long itemsIndexed, itemsContentIndexed, applicationSize;
    }
}
