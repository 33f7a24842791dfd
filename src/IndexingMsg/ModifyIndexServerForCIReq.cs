/*
 * Wraps a single index server modify request.
 */
namespace IndexingMsg
{
    public class ModifyIndexServerForCIReq
    {
        public ModifyIndexServerReq modifyIndexServerReq;
    }
}
