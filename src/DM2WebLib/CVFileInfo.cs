namespace DM2WebLib
{
    /// <summary>Name parts of a file path, as CVFile.GetFileInfo returns them.</summary>
    public class CVFileInfo
    {
        public string Directory;
        public string FileName;
        public string Extension;
        public long Length;
    }
}
