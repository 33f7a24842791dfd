using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    /// <summary>
    /// Role of the collections of SharePoint Online content.
    /// </summary>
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
