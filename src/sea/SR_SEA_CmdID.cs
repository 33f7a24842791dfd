/*
 * Declares two commands, valued 0 and 1 in declaration order.
 */
namespace com.pelvevel.biz.sea
{
    public enum SR_SEA_CmdID
    {
        SEA_CREATE_TASK_REQ,
        SEA_PERFORM_MULTICELL_JOBOP_REQ
    }
}
