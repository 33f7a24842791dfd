/*
 * Schedule days: one flag per weekday, plus a day number, week of month and day.
 */
namespace TMMsgMsg
{
    public class DaysToRun
    {
        public bool Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday;
        public int onDayNumber;
        public WeekOfMonth week;
        public Day day;
    }
}
