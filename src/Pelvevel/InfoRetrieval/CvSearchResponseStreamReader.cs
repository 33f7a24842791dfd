using System;
using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Reads a streamed search's results batch by batch after its first answer; the stream ends when
    /// every hit has been read, a batch comes back empty, or the reader is closed.
    /// </summary>
    public class CvSearchResponseStreamReader
    {
        private readonly IQueryLayer layer;
        private readonly string query;
        private readonly ulong batchSize;
        private readonly long totalHits;
        private ulong offset;

        public CvSearchResponseStreamReader(IQueryLayer layer, string query, ulong batchSize, ulong offset, long totalHits)
        {
            this.layer = layer;
            this.query = query;
            this.batchSize = batchSize;
            this.offset = offset;
            this.totalHits = totalHits;
            EndOfStream = (long)offset >= totalHits;
        }

        public bool EndOfStream { get; private set; }
        private string lastErrorMsg;
        public string LastErrorMsg { get { return lastErrorMsg ?? (EndOfStream ? "End of stream: all results were read" : null); } private set { lastErrorMsg = value; } }

        /// <summary>
        /// The next batch; null at the end of the stream or when the index server fails (LastErrorMsg says which).
        /// </summary>
        public CVSearchResp ReadNext()
        {
            if (EndOfStream)
            {
                return null;
            }
            try
            {
                CVSearchResp batch = layer.Execute(query, batchSize, offset);
                int read = batch.searchResult?.resultItem?.Count ?? 0;
                offset += (ulong)read;
                EndOfStream = read == 0 || (long)offset >= totalHits;
                return batch;
            }
            catch (Exception e)
            {
                LastErrorMsg = e.Message;
                return null;
            }
        }

        public void Close()
        {
            EndOfStream = true;
        }
    }
}
