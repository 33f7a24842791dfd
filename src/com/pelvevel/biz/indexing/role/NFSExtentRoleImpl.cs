/*
 * Gives the base creator the extent role table and config attribute; the schema merges the one
 * shared table named ContentStoreNFSExtent before the role table's fields.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of file-share extents.
    public class NFSExtentRoleImpl : RoleBaseSchemaCreator
    {
        public NFSExtentRoleImpl() : base(typeof(ContentStoreNFSExtentAttributes), typeof(ContentStoreNFSExtentConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreNFSExtent" };
        }
    }
}
