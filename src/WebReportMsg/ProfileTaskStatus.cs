/*
 * Status of a profile task; New, with value 0, is its only member.
 */
namespace WebReportMsg
{
    public enum ProfileTaskStatus
    {
        New = 0
    }
}
