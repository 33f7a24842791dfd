/*
 * Days of the week, from Sunday 0 to Saturday 6.
 */
namespace TMMsgMsg
{
    public enum Day
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6
    }
}
