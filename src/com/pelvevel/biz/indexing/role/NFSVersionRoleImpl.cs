/*
 * Gives the base creator the version role table and config attribute; the schema merges the one
 * shared table named ContentStoreNFSVersion before the role table's fields.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of file-share item versions.
    public class NFSVersionRoleImpl : RoleBaseSchemaCreator
    {
        public NFSVersionRoleImpl() : base(typeof(ContentStoreNFSVersionAttributes), typeof(ContentStoreNFSVersionConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreNFSVersion" };
        }
    }
}
