/*
 * Uses the same role table and three shared tables as FileRoleImpl, so it builds the same file
 * schema, but takes its configuration changes from the edge config attribute.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of edge drive files.
    public class EdgeDriveRoleImpl : RoleBaseSchemaCreator
    {
        public EdgeDriveRoleImpl() : base(typeof(ContentStoreFileAttributes), typeof(ContentStoreEdgeConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile" };
        }
    }
}
