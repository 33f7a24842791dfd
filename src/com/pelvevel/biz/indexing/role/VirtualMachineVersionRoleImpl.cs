/*
 * Pairs the VM version attribute and config types and names two schema tables, so its set is the
 * latest role's single VM table plus the version table.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of virtual machine versions.
    public class VirtualMachineVersionRoleImpl : RoleBaseSchemaCreator
    {
        public VirtualMachineVersionRoleImpl() : base(typeof(ContentStoreVMVersionAttributes), typeof(ContentStoreVMVersionConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreVMAttributes", "ContentStoreVMVersionAttributes" };
        }
    }
}
