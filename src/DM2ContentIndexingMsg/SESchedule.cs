/*
 * Holds a day, hour, minutes, repeat unit and an isActive bool for one schedule.
 */
namespace DM2ContentIndexingMsg
{
    public class SESchedule
    {
        public SEScheduleDay day;
        public int hour;
        public bool isActive;
        public int minutes;
        public SEScheduleRepeatUnits repeatUnits;
    }
}
