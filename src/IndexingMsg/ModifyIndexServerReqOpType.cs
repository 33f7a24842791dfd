/*
 * ADD is 0 and DELETE is 1, so an unset operation reads as ADD.
 */
namespace IndexingMsg
{
    public enum ModifyIndexServerReqOpType
    {
        ADD = 0,
        DELETE = 1
    }
}
