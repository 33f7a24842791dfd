/*
 * Where a task starts from; some values have two names, e.g. COMMAND_LINE and COMMANDLINE are both
 * 3.
 */
namespace TMMsgMsg
{
    public enum InitFromType
    {
        COMMSERV = 0,
        COMMCELL = 1,
        COMMCELL_WINFORMS = 2,
        INIT_FROM_WEB = 2,
        COMMAND_LINE = 3,
        COMMANDLINE = 3,
        directApi = 4
    }
}
