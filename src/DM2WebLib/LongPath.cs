using System.IO;

namespace DM2WebLib
{
    /// <summary>File operations on paths longer than the old path limit; .NET takes those as they are.</summary>
    public static class LongPath
    {
        public static class LongPathFile
        {
            public static void Delete(string path)
            {
                File.Delete(path);
            }
        }
    }
}
