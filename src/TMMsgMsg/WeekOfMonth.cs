/*
 * Week within a month: none 0, first to fourth 1 to 4, last 5.
 */
namespace TMMsgMsg
{
    public enum WeekOfMonth
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }
}
