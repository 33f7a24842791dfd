/*
 * Six index commands numbered 0 to 5, with add at 0 and so the default.
 */
namespace IndexingMsg
{
    public enum IdxCmdType
    {
        EIdxAddCommand = 0,
        EIdxDelCommand = 1,
        EIdxModifyPathCommand = 2,
        EIdxAddAfileCommand = 3,
        EIdxUpdateAfileCommand = 4,
        EIdxUpdateSystemStateAfileCommand = 5
    }
}
