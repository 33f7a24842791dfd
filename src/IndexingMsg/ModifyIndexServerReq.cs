/*
 * Request to add or delete an index server for a list of entities of one type; opType defaults to
 * ADD, and skipIfPrimaryExistsForEngine sits beside isPrimary.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class ModifyIndexServerReq
    {
        public ModifyIndexServerReqOpType opType;
        public AppMsg.IdxDbEngineType engineType;
        public int idxServerClientId;
        public bool isPrimary, skipIfPrimaryExistsForEngine;
        public CvEntitiesMsg.EntityType entityType;
        public List<int> entityIdList;
    }
}
