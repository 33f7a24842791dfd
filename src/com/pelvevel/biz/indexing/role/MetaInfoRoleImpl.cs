using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of backup metadata (user and group information, archives).
    public class MetaInfoRoleImpl : RoleBaseSchemaCreator
    {
        public MetaInfoRoleImpl() : base(typeof(ContentStoreMetaInfoAttributes), typeof(ContentStoreDefaultConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreMetaInfoAttributes" };
        }
    }
}
