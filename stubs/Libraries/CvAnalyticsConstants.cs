// Stand-in for the analytics library's constants (CvAnalyticsLib.Constants), which src/ only imports with using static.
namespace CvAnalyticsLib
{
    public static class Constants
    {
    }
}
