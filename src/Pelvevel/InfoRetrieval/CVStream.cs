using System.IO;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// An index server's answer read in full, for callers that stream it on (exports, raw results).
    /// </summary>
    public class CVStream : MemoryStream
    {
        public CVStream(byte[] content) : base(content)
        {
        }
    }
}
