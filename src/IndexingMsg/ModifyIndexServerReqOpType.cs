namespace IndexingMsg
{
    public enum ModifyIndexServerReqOpType
    {
        ADD = 1,
        DELETE = 2
    }
}
