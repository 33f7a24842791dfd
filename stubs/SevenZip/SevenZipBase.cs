// Stand-in for the SevenZip wrapper's base class: the native library path has no use here.
namespace SevenZip
{
    public abstract class SevenZipBase
    {
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }
}
