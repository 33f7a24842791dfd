// Stand-in for the compression methods of the SevenZip wrapper of the native 7z library.
namespace SevenZip
{
    public enum CompressionMethod
    {
        Default
    }
}
