namespace AppMsg
{
    public enum DayOfTheWeek
    {
        Friday,
        Monday,
        Saturday,
        Sunday,
        Thursday,
        Tuesday,
        Wednesday
    }
}
