/*
 * Lists days alphabetically, so FRIDAY is 0 and WEDNESDAY 6; a cast from DayOfWeek does not match.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEScheduleDay
    {
        FRIDAY,
        MONDAY,
        SATURDAY,
        SUNDAY,
        THURSDAY,
        TUESDAY,
        WEDNESDAY
    }
}
