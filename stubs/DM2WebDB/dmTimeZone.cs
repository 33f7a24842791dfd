// Stand-in for the management server's time zones.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmTimeZone
    {
        /// <summary>The machine's time zones, with ids handed out from 1 in the order the system lists them.</summary>
        public DM2ContentIndexingDataContract.DM2TimeZoneList GetListOfTimeZones()
        {
            DM2ContentIndexingDataContract.DM2TimeZoneList list = new DM2ContentIndexingDataContract.DM2TimeZoneList();
            list.timezones = TimeZoneInfo.GetSystemTimeZones().Select((z, i) => new DM2ContentIndexingDataContract.DM2TimeZone { tzId = (uint)(i + 1), timezoneDisplayName = z.DisplayName }).ToList();
            return list;
        }
    }
}
