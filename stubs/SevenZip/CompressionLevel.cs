// Stand-in for the compression levels of the SevenZip wrapper of the native 7z library.
namespace SevenZip
{
    public enum CompressionLevel
    {
        Fast
    }
}
