namespace TMMsgMsg
{
    public enum InitFromType
    {
        COMMCELL = 0,
        COMMCELL_WINFORMS = 1,
        INIT_FROM_WEB = 1,
        COMMAND_LINE = 2,
        COMMANDLINE = 2,
        directApi = 3,
        COMMSERV = 4
    }
}
