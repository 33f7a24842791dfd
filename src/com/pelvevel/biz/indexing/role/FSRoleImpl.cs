using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of file-system backup filters and metadata kept for remote retention.
    public class FSRoleImpl : RoleBaseSchemaCreator
    {
        public FSRoleImpl() : base(typeof(ContentStoreFsAttributes), typeof(ContentStoreFsConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFS" };
        }
    }
}
