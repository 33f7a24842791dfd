// Stand-in for the management server's download-center open access.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbDCOpenAccess
    {
        /// <summary>The categories and subcategories everyone may see (dcOpenAccess rows: id, entityType, name).</summary>
        public List<AppDataContract.DCLookupEntity> GetEntities()
        {
            return WebDbStore.Select("dcOpenAccess").Select(e => new AppDataContract.DCLookupEntity
            {
                id = WebDbStore.Int(e, "id"),
                entityType = (AppDataContract.DCEntityType)Enum.Parse(typeof(AppDataContract.DCEntityType), WebDbStore.Str(e, "entityType"), true),
                name = WebDbStore.Str(e, "name")
            }).ToList();
        }
    }
}
