/*
 * Builds the schema of SharePoint Online collections from the SharePoint attribute type, with the
 * file-system config type as its config, and names four schema tables: the common file/email,
 * protected, file and SharePoint ones.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of SharePoint Online content.
    public class SharePointRoleImpl : RoleBaseSchemaCreator
    {
        public SharePointRoleImpl() : base(typeof(ContentStoreSharePointAttributes), typeof(ContentStoreFsConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile", "ContentStoreSharePoint" };
        }
    }
}
