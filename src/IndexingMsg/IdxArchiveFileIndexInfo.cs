/*
 * Six unsigned counters and ids describing one archive file's item counts.
 */
namespace IndexingMsg
{
    public class IdxArchiveFileIndexInfo
    {
        public uint afileId, totalItemsCount, validItemsCount, maskedItemsCount, commcellNo, maxAfileOffset;
    }
}
