/*
 * Four units in alphabetical order: DAILY 0 through WEEKLY 3.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEScheduleRepeatUnits
    {
        DAILY,
        HOURLY,
        MINUTELY,
        WEEKLY
    }
}
