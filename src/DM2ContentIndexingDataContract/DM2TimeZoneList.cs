/*
 * Holds a list of time zones.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class DM2TimeZoneList
    {
        public List<DM2TimeZone> timezones;
    }
}
