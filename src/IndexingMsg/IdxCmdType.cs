namespace IndexingMsg
{
    public enum IdxCmdType
    {
        EIdxAddCommand = 1,
        EIdxDelCommand = 2,
        EIdxModifyPathCommand = 3,
        EIdxAddAfileCommand = 4,
        EIdxUpdateAfileCommand = 5,
        EIdxUpdateSystemStateAfileCommand = 6
    }
}
