/*
 * Archive file number, flags, offset, creation time and group number.
 */
namespace IndexingMsg
{
    public class IdxAfileInfo
    {
        public uint afileNumber, flags;
        public long offset, creationTime;
        public int agroupNumber;
    }
}
