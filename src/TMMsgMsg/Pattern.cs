/*
 * A schedule pattern: days to run, frequency type with its interval and recurrence numbers, active
 * start and end times (long) and dates (uint), time zone and flags.
 */
namespace TMMsgMsg
{
    public class Pattern
    {
        public DaysToRun daysToRun;
        public FreqType freq_type;
        public uint freq_interval, freq_recurrence_factor, freq_relative_interval, freq_subday_interval;
        public long active_start_time, active_end_time;
        public uint active_start_date, active_end_date;
        public CvEntitiesMsg.CVTimeZone timeZone;
        public uint flags;
    }
}
