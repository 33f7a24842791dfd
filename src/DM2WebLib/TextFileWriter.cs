/*
 * Writes text to a file under a folder. The constructor only fixes the path and the encoding. The
 * writer opens on openFile, or on the first write, and close disposes it. delete closes the file
 * before removing it. write and close catch every exception, log it at level 1 and return false.
 */
using System;
using System.IO;
using System.Text;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>
    /// Writes a text file line by line (file lists, EDRM pages, bulk-insert data). The write and close
    /// operations log a failure and return false instead of throwing.
    /// </summary>
    public class TextFileWriter
    {
        private const string Source = "TextFileWriter";
        private readonly Encoding encoding;
        private StreamWriter writer;

        public TextFileWriter(string folder, string fileName, Encoding encoding)
        {
            DataFilePath = Path.Combine(folder, fileName);
            this.encoding = encoding;
        }

        public string DataFilePath { get; private set; }

        public void openFile(bool append, bool autoFlush)
        {
            // Creates the parent folder first, so a path under a folder that does not exist yet
            // can still be opened.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DataFilePath)));
            writer = new StreamWriter(DataFilePath, append, encoding) { AutoFlush = autoFlush };
        }

        public bool write(string text, bool flush, bool newLine)
        {
            try
            {
                // A write before openFile opens the file in append mode without auto-flush, so it
                // adds to an existing file.
                if (writer == null)
                    openFile(true, false);
                writer.Write(newLine ? text + Environment.NewLine : text);
                if (flush)
                    writer.Flush();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl(Source, 1, "Writing [{0}] failed: {1}", DataFilePath, e.Message);
                return false;
            }
        }

        /// <summary>Writes the last line, if any, and closes the file.</summary>
        public bool close(string lastLine = null)
        {
            // A null lastLine counts as written. If the last write fails, the file is still
            // closed, but close returns false.
            bool written = lastLine == null || write(lastLine, false, true);
            try
            {
                if (writer != null)
                    writer.Dispose();
                // Cleared, so a later write reopens the file in append mode.
                writer = null;
                return written;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl(Source, 1, "Closing [{0}] failed: {1}", DataFilePath, e.Message);
                return false;
            }
        }

        public void delete()
        {
            close();
            CVFile.TryDelete(DataFilePath);
        }
    }
}
