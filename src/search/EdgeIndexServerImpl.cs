using DM2ContentIndexingMsg;
using DM2WebDB;
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    public class EdgeIndexServerImpl : IndexServerImpl
    {
        public EdgeIndexServerImpl()
            : base("EDGE Drive")
        { }

        protected override List<DataSourceCollectionInfo> GetComplianceModeSourceIndexDataSources()
        {
            // According to the role name we have to generate the right set of collection names and
            // cores for them, dynamically
            var dataSources = new List<DataSourceCollectionInfo>();

            String prefix = RoleInfo.GetStandaloneCorePrefix(_roleName);

            // Names are zero-based. A prefix "c" with a maximum of 3 gives c0, c1 and c2. A
            // maximum of zero or less returns an empty list, not null.
            for (int i = 0; i < RoleInfo.GetMaxStandaloneCores(_roleName); i++)
            {
                // Every generated entry has schema version 1 and the server's cloud id.
                dataSources.Add(new DataSourceCollectionInfo
                {
                    CollectionName = $"{prefix}{i}",
                    CloudId = _cloudId,
                    SchemaVersion = 1
                });
            }

            return dataSources;
        }
    }
}
