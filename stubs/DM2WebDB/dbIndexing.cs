// Stand-in for the management server's indexing tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dbIndexing
    {
        // Schema entities are schemaEntity rows: datasourceId, entityName, entityType, requestInfo, status, hashInfo.
        public class EntityInfo
        {
            public string entityName;
            public int entityType;
            public string requestInfo;
            public int status;
            public string hashInfo;
        }

        public class DBSchemaInfo
        {
            public int datasourceId;
            public int userId;
            public List<EntityInfo> infos;
            public List<EntityInfo> deleteInfos;
        }

        /// <summary>Applies a DBSchemaInfo (as XML): its infos are added or replaced, its deleteInfos removed.</summary>
        public void UpdateSolrConfigInfo(string updateInfo)
        {
            DBSchemaInfo info;
            using (System.IO.StringReader reader = new System.IO.StringReader(updateInfo))
                info = (DBSchemaInfo)new System.Xml.Serialization.XmlSerializer(typeof(DBSchemaInfo)).Deserialize(reader);
            foreach (EntityInfo e in info.deleteInfos ?? new List<EntityInfo>())
                WebDbStore.Delete("schemaEntity", "datasourceId", info.datasourceId, "entityName", e.entityName, "entityType", e.entityType);
            foreach (EntityInfo e in info.infos ?? new List<EntityInfo>())
                WebDbStore.Upsert("schemaEntity", new object[] { "datasourceId", info.datasourceId, "entityName", e.entityName, "entityType", e.entityType },
                    "requestInfo", e.requestInfo, "status", e.status, "hashInfo", e.hashInfo, "userId", info.userId);
        }

        public EntityInfoByGroup GetEntityHashInfos(int datasourceId)
        {
            EntityInfoByGroup group = new EntityInfoByGroup();
            foreach (Dictionary<string, string> e in WebDbStore.Select("schemaEntity", "datasourceId", datasourceId))
            {
                CVInfoRetrievalService.DataContract.SchEntityType type = (CVInfoRetrievalService.DataContract.SchEntityType)WebDbStore.Int(e, "entityType");
                if (!group.entityToNamedHashMap.ContainsKey(type))
                    group.entityToNamedHashMap[type] = new Dictionary<string, CVInfoRetrievalService.DataContract.HashAdditionalInfo>();
                group.entityToNamedHashMap[type][WebDbStore.Str(e, "entityName")] = new CVInfoRetrievalService.DataContract.HashAdditionalInfo { status = WebDbStore.Int(e, "status") };
            }
            return group;
        }

        public EntityInfoByGroup GetEntityHashInfos(int datasourceId, CVInfoRetrievalService.DataContract.SchEntityType entityType)
        {
            EntityInfoByGroup group = GetEntityHashInfos(datasourceId);
            foreach (CVInfoRetrievalService.DataContract.SchEntityType other in group.entityToNamedHashMap.Keys.Where(k => k != entityType).ToList())
                group.entityToNamedHashMap.Remove(other);
            return group;
        }
    }
}
