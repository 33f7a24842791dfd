/*
 * Declares one compression method, Default, whose value is 0.
 */
namespace CvDotNetCoreStub
{
    public enum CompressionMethod
    {
        Default
    }
}
