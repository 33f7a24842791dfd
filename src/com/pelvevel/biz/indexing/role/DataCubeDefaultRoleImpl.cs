using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of any data pushed by data sources.
    public class DataCubeDefaultRoleImpl : RoleBaseSchemaCreator
    {
        public DataCubeDefaultRoleImpl() : base(typeof(ContentStoreDataSourceAttributes), typeof(ContentStoreDataSourceConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreDataSource" };
        }
    }
}
