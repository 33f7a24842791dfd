/*
 * Declares one compression level, Fast, whose value is 0.
 */
namespace CvDotNetCoreStub
{
    public enum CompressionLevel
    {
        Fast
    }
}
