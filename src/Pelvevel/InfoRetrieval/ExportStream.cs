using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// An export's answer, with the report files it was written to and how many documents it read.
    /// </summary>
    public class ExportStream : CVStream
    {
        public List<string> OutputFiles = new List<string>();
        public long TotalRecordsRead;

        public ExportStream(byte[] content) : base(content)
        {
        }
    }
}
