///////////////////////////////////////////////////////////////
//  DataCubeLDAPDefaultRoleImpl.cs
//  Implementation of the Class DataCubeLDAPDefaultRoleImpl
///////////////////////////////////////////////////////////////

using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    public class DataCubeLDAPDefaultRoleImpl : RoleBaseSchemaCreator
    {
        /// <summary>
        /// Passes two attribute types to the base constructor; the first,
        /// ContentStoreLDAPAttributes, also appears by name in the set returned below.
        /// </summary>
        public DataCubeLDAPDefaultRoleImpl() : base(typeof(ContentStoreLDAPAttributes), typeof(ContentStoreDataSourceConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            // Builds a new four-name set on every call, so no caller shares or alters another's
            // copy.
            return new HashSet<string>() { "ContentStoreBase", "ContentStoreDataSource", "ContentStoreLDAPAttributes", "ContentStoreEE" };
        }
    }
}
