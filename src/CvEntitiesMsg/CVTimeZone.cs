/*
 * Pairs an unsigned time zone id with its name.
 */
namespace CvEntitiesMsg
{
    public class CVTimeZone
    {
        public uint TimeZoneID;
        public string TimeZoneName;
    }
}
