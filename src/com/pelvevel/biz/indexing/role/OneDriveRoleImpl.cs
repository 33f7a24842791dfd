/*
 * Uses FileRoleImpl's file-system config attribute and its three shared tables, adds
 * ContentStoreOneDrive, and has its own OneDrive role table supply the unique key.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of OneDrive content.
    public class OneDriveRoleImpl : RoleBaseSchemaCreator
    {
        public OneDriveRoleImpl() : base(typeof(ContentStoreOneDriveAttributes), typeof(ContentStoreFsConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile", "ContentStoreOneDrive" };
        }
    }
}
