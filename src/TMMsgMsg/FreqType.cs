/*
 * Schedule frequencies; every value but FREQ_NONE is a power of two, and FREQ_EVERY_WEEK and
 * WEEKLY are both 8.
 */
namespace TMMsgMsg
{
    public enum FreqType
    {
        FREQ_NONE = 0,
        FREQ_ONCE = 1,
        DAILY = 4,
        FREQ_EVERY_WEEK = 8,
        WEEKLY = 8,
        FREQ_EVERY_MONTH = 16,
        FREQ_DIFFERENT_WEEK_OF_DAY_AT_MONTH = 32,
        FREQ_DIFFERENT_DAYS_OF_WEEK = 1024
    }
}
