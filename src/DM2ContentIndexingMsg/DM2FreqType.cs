namespace DM2ContentIndexingMsg
{
    public enum DM2FreqType
    {
        FREQ_ONETIME,
        FREQ_WEEKLY,
        FREQ_DAILY,
        FREQ_DIFFERENT_DAYS_OF_WEEK,
        FREQ_EVERY_MONTH,
        FREQ_EVERY_WEEK,
        FREQ_NONE
    }
}
