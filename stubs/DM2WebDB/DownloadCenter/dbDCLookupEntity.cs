// Stand-in for the management server's download-center lookup entities.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbDCLookupEntity
    {
        // Lookup entities are dcLookupEntity rows: entityType, id, name; their properties are dcLookupEntityProp rows (entityType, id, name, value).
        private static Dictionary<int, string> Names(int entityType)
        {
            return WebDbStore.Select("dcLookupEntity", "entityType", entityType).ToDictionary(e => WebDbStore.Int(e, "id"), e => WebDbStore.Str(e, "name"));
        }

        public Dictionary<int, string> GetCategoryMap()
        {
            return Names((int)DM2WebLib.DCEntityType.CATEGORY);
        }

        public Dictionary<int, string> GetPlatformMap()
        {
            return Names((int)DM2WebLib.DCEntityType.PLATFORM);
        }

        public Dictionary<int, object> GetEntityProperties(int entityType, string propertyName)
        {
            return WebDbStore.Select("dcLookupEntityProp", "entityType", entityType, "name", propertyName).ToDictionary(p => WebDbStore.Int(p, "id"), p => (object)WebDbStore.Str(p, "value"));
        }

        public Dictionary<string, string> GetAllEntityProperties(int entityType, int entityId)
        {
            return WebDbStore.Select("dcLookupEntityProp", "entityType", entityType, "id", entityId).ToDictionary(p => WebDbStore.Str(p, "name"), p => WebDbStore.Str(p, "value"));
        }

        /// <summary>A package repository (dcRepository rows), or null.</summary>
        public AppMsg.DCPackageRepository getPackageRepository(int repositoryId)
        {
            Dictionary<string, string> r = WebDbStore.Find("dcRepository", "repositoryId", repositoryId);
            return r == null ? null : new AppMsg.DCPackageRepository
            {
                repositoryId = repositoryId, clientId = WebDbStore.Int(r, "clientId"), serverType = WebDbStore.Int(r, "serverType"), networkPath = WebDbStore.Str(r, "networkPath"),
                domainAndUserName = WebDbStore.Str(r, "domainAndUserName"), encodedPassword = WebDbStore.Str(r, "encodedPassword")
            };
        }
    }
}
