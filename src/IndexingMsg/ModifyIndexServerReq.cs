namespace IndexingMsg
{
    public class ModifyIndexServerReq
    {
        public ModifyIndexServerReqOpType opType;
        public AppMsg.IdxDbEngineType engineType;
        public int idxServerClientId;
    }
}
