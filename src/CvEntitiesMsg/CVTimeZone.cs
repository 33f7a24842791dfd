namespace CvEntitiesMsg
{
    public class CVTimeZone
    {
        public int TimeZoneID;
        public string TimeZoneName;
    }
}
