/*
 * Groups int ids and an attribute, two core name strings, an owner id, a long creation time, the
 * SEDataSource list and a CVSchema.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SECollectionInfo
    {
        public int attribute;
        public int clientId;
        public int cloudId;
        public string computedCoreName;
        public int coreId;
        public string coreName;
        public long createUTCTime;
        public List<SEDataSource> datasources;
        public string ownerUserId;
        public CVSchema schema;
    }
}
