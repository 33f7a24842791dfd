/*
 * Aliases seven FreqType members as constants under FREQ_ names; most keep their target's name,
 * but FREQ_ONETIME maps to FREQ_ONCE, and FREQ_DAILY and FREQ_WEEKLY map to DAILY and WEEKLY.
 */
using TMMsgMsg;

namespace DM2ContentIndexingMsg
{
    // The schedule options' frequencies are the task manager pattern's own (DM2ScheduleOptions.freq_type).
    public static class DM2FreqType
    {
        /// <summary>
        /// Each value is const, so it is compiled into calling code, and changing a mapping
        /// requires those callers to be rebuilt.
        /// </summary>
        public const FreqType FREQ_NONE = FreqType.FREQ_NONE;
        public const FreqType FREQ_ONETIME = FreqType.FREQ_ONCE;
        public const FreqType FREQ_DAILY = FreqType.DAILY;
        public const FreqType FREQ_WEEKLY = FreqType.WEEKLY;
        public const FreqType FREQ_EVERY_WEEK = FreqType.FREQ_EVERY_WEEK;
        public const FreqType FREQ_EVERY_MONTH = FreqType.FREQ_EVERY_MONTH;
        public const FreqType FREQ_DIFFERENT_DAYS_OF_WEEK = FreqType.FREQ_DIFFERENT_DAYS_OF_WEEK;
    }
}
