// Stand-in for the NFS object store's read stream (an outside library): the item is read from its
// file path on this machine, in chunks of the given size.
using System.IO;

namespace DM2WebLib.NFSObjectStore
{
    public class CVNFSFileStream : FileStream
    {
        public CVNFSFileStream(string subClientName, uint appId, string documentId, string fileName, long length, int chunkSize)
            : base(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, chunkSize > 0 ? chunkSize : 4096)
        {
        }
    }
}
