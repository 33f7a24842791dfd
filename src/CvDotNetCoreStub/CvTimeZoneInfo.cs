/*
 * Converts a UTC DateTime into the given zone's local time.
 */
using System;

namespace CvDotNetCoreStub
{
    public static class CvTimeZoneInfo
    {
        public static DateTime ConvertTimeFromUtc(DateTime time, TimeZoneInfo zone)
        {
            // Setting Kind to Unspecified makes ConvertTimeFromUtc read the value as UTC even when
            // it arrives marked Local, a Kind for which that call would throw.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), zone);
        }
    }
}
