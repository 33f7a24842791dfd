/*
 * Days of the week, numbered 0 for Sunday through 6 for Saturday.
 */
namespace AppMsg
{
    public enum DayOfTheWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }
}
