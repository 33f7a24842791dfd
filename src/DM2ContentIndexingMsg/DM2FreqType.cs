namespace DM2ContentIndexingMsg
{
    public enum DM2FreqType
    {
        FREQ_ONETIME,
        FREQ_WEEKLY
    }
}
