namespace IndexingMsg
{
    public enum IdxCmdType
    {
        EIdxAddCommand = 1,
        EIdxDelCommand = 2
    }
}
