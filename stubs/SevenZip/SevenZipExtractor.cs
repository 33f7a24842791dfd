// Stand-in for the SevenZip wrapper of the native 7z library (no registry serves it): reads archives
// with SharpCompress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    public class SevenZipExtractor : IDisposable
    {
        public class ArchiveFileInfo
        {
            public string FileName;
        }

        private readonly IArchive archive;

        public SevenZipExtractor(Stream archiveStream)
        {
            archive = ArchiveFactory.Open(archiveStream);
        }

        public List<ArchiveFileInfo> ArchiveFileData
        {
            get { return archive.Entries.Where(e => !e.IsDirectory).Select(e => new ArchiveFileInfo { FileName = e.Key }).ToList(); }
        }

        public void ExtractArchive(string directory)
        {
            foreach (IArchiveEntry entry in archive.Entries.Where(e => !e.IsDirectory))
                entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
