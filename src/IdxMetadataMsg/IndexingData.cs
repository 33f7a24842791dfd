/*
 * Two indexing times as longs plus a symbolic link target path.
 */
namespace IdxMetadataMsg
{
    public class IndexingData
    {
        public long fileChangeTime, firstSeenTime;
        public string symLinkTargetPath;
    }
}
