/*
 * Merges the three file tables plus ContentStoreEdgeDriveVersion around its own version role
 * table; configuration changes come from the edge version config attribute, not the one
 * EdgeDriveRoleImpl uses.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of edge drive file versions.
    public class EdgeDriveVersionRoleImpl : RoleBaseSchemaCreator
    {
        public EdgeDriveVersionRoleImpl() : base(typeof(ContentStoreEdgeDriveVersionAttributes), typeof(ContentStoreEdgeVersionConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile", "ContentStoreEdgeDriveVersion" };
        }
    }
}
