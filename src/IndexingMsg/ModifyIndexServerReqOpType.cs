namespace IndexingMsg
{
    public enum ModifyIndexServerReqOpType
    {
    }
}
