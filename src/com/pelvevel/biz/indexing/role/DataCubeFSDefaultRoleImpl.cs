using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of file data pushed by data sources.
    public class DataCubeFSDefaultRoleImpl : RoleBaseSchemaCreator
    {
        public DataCubeFSDefaultRoleImpl() : base(typeof(ContentStoreFsAttributes), typeof(ContentStoreDataSourceConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreDataSource", "ContentStoreFS" };
        }
    }
}
