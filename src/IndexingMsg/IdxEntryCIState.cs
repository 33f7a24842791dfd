/*
 * One state, Uptodate, at 0, so an unset value reads as it.
 */
namespace IndexingMsg
{
    public enum IdxEntryCIState
    {
        Uptodate = 0
    }
}
