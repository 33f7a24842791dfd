using System.IO;

namespace DM2WebLib
{
    /// <summary>A read stream on a file that, where asked, deletes the file when the stream is closed.</summary>
    public class CVFileStream : FileStream
    {
        private readonly string path;
        private readonly bool deleteOnClose;

        public CVFileStream(string path, int bufferSize, bool deleteOnClose)
            : base(path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize)
        {
            this.path = path;
            this.deleteOnClose = deleteOnClose;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && deleteOnClose && File.Exists(path))
                File.Delete(path);
        }
    }
}
