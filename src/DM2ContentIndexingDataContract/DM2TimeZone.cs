/*
 * Pairs a time zone display name with an unsigned id.
 */
namespace DM2ContentIndexingDataContract
{
    public class DM2TimeZone
    {
        public string timezoneDisplayName;
        public uint tzId;
    }
}
