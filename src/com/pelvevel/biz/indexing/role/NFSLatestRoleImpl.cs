using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of the latest state of file-share items.
    public class NFSLatestRoleImpl : RoleBaseSchemaCreator
    {
        public NFSLatestRoleImpl() : base(typeof(ContentStoreNFSLatestAttributes), typeof(ContentStoreNFSLatestConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreNFSLatest" };
        }
    }
}
