// Stand-in for the native packing tool that turns a folder into one self-extracting file that runs its
// setup file: here the folder is packed as a zip archive (System.IO.Compression) beside the folder.
using System.IO;
using System.IO.Compression;

namespace com.pelvevel.biz.sea
{
    public class CvPackingTool
    {
        private readonly string sourceDir;
        private readonly string outputFile;

        public CvPackingTool(string setupFile, string sourceDir, string outputFile)
        {
            this.sourceDir = sourceDir;
            this.outputFile = outputFile;
        }

        public void Pack()
        {
            string target = Path.Combine(Directory.GetParent(sourceDir).FullName, outputFile);
            if (File.Exists(target))
                File.Delete(target);
            ZipFile.CreateFromDirectory(sourceDir, target);
        }
    }
}
