using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2ScheduleOptions
    {
        public List<global::AppMsg.DayOfTheWeek> dayOfTheWeek;
        public bool enabled;
        public uint end_date;
        public uint end_time_hour;
        public uint end_time_min;
        public DM2FreqType freq_type;
        public int OnDayNr;
        public bool OnDayNrFieldSpecified;
        public int OnDayOfWeek;
        public int OnWeekNr;
        public uint start_date;
        public uint start_time_hour;
        public uint start_time_min;
        public string timeZone;
        public bool timeZoneFieldSpecified;
        public uint tzId;
        public bool tzIdFieldSpecified;
    }
}
