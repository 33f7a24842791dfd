/*
 * One chunk of a file: bytes at a long offset, the file name and long size, a request id, and an
 * end-of-file flag.
 */
namespace DM2ContentIndexingDataContract
{
    public class FileData
    {
        public byte[] data;
        public bool endFile;
        public string fileName;
        public long fileSize;
        public long offset;
        public string requestId;
    }
}
