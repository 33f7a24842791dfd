/*
 * Builds file collections from the file role table and the file-system config attribute, merging
 * the common, protected and file tables; OneDriveRoleImpl adds one table to this set.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of backed-up files and folders.
    public class FileRoleImpl : RoleBaseSchemaCreator
    {
        public FileRoleImpl() : base(typeof(ContentStoreFileAttributes), typeof(ContentStoreFsConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile" };
        }
    }
}
