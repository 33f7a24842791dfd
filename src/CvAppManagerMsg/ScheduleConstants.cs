/*
 * Declares a static class with no members.
 */
namespace CvAppManagerMsg
{
    public static class ScheduleConstants
    {
    }
}
