/*
 * Wraps a file opened for reading in a forward-only, read-only Stream. Reads and the current
 * position come from the inner FileStream, while every write, seek, flush or length operation
 * throws.
 */
using System;
using System.IO;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Stream to read the file.
    /// </summary>
    class DownloadStream : Stream
    {
        /// <summary>
        /// Owned by this wrapper and closed or disposed with it.
        /// </summary>
        FileStream inStream;

        /// <summary>
        /// File.OpenRead throws here if the path cannot be opened, so no instance exists without an
        /// open stream.
        /// </summary>
        internal DownloadStream(string filePath)
        {
            // Validate the file path in the caller method.
            // Open the stream and read it back.    
            inStream = File.OpenRead(filePath);
        }

        public override bool CanRead
        {
            get
            {
                return inStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                // Reported as not seekable even when the inner FileStream could seek, so consumers
                // must read straight through.
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
            // Throws rather than doing nothing, like the other write-side members.
            throw new Exception("This stream does not support writing.");
        }

        public override long Length
        {
            get
            {
                throw new Exception("This stream does not support the Length property.");
            }
        }

        public override long Position
        {
            get
            {
                return inStream.Position;
            }
            set
            {
                throw new Exception("This stream does not support setting the Position property.");
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("This stream does not support seeking.");
        }

        public override void SetLength(long value)
        {
            throw new Exception("This stream does not support setting the Length.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new Exception("This stream does not support writing.");
        }

        /// <summary>
        /// The inner stream is closed first, and base.Close still runs if that throws.
        /// </summary>
        public override void Close()
        {
            try
            {
                inStream.Close();
            }
            finally
            {
                base.Close();
            }
        }
        /// <summary>
        /// Disposes the inner stream whatever the disposing flag is, then always runs the base
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                inStream.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
