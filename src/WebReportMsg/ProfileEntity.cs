/*
 * Profile entity kinds; TASK, PROFILETASK, ePROF_TASK and Task all share value 0 and compare
 * equal.
 */
namespace WebReportMsg
{
    public enum ProfileEntity
    {
        TASK = 0,
        PROFILETASK = 0,
        ePROF_TASK = 0,
        Task = 0,
        EDISCOVERY = 1
    }
}
