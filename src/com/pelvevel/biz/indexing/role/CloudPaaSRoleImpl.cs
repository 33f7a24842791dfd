/*
 * Gives the base creator the cloud PaaS role table and the default config attribute; besides the
 * role table, the schema merges only the table named ContentStoreCloudPaaS.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of cloud PaaS workloads.
    public class CloudPaaSRoleImpl : RoleBaseSchemaCreator
    {
        public CloudPaaSRoleImpl() : base(typeof(ContentStoreCloudPaaSAttributes), typeof(ContentStoreDefaultConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreCloudPaaS" };
        }
    }
}
