/*
 * Returns a list of collection info and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetCollectionsResp
    {
        public List<SECollectionInfo> collections;
        public Error error;
    }
}
