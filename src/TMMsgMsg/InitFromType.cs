namespace TMMsgMsg
{
    public enum InitFromType
    {
        COMMCELL = 1,
        COMMCELL_WINFORMS = 2,
        INIT_FROM_WEB = 2,
        COMMAND_LINE = 3,
        COMMANDLINE = 3,
        directApi = 4,
        COMMSERV = 5
    }
}
