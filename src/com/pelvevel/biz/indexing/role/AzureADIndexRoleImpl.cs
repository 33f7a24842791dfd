/*
 * Gives the base creator the meta-info role table and the default config attribute, and names one
 * shared table; MetaInfoRoleImpl passes exactly the same types and names.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of Azure AD objects.
    public class AzureADIndexRoleImpl : RoleBaseSchemaCreator
    {
        public AzureADIndexRoleImpl() : base(typeof(ContentStoreMetaInfoAttributes), typeof(ContentStoreDefaultConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreMetaInfoAttributes" };
        }
    }
}
