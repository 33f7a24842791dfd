/*
 * Pairs the virtual machine attribute and config types for collections of the latest virtual
 * machines and names one schema table, ContentStoreVMAttributes, which the version role also
 * lists.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of virtual machines.
    public class VirtualMachineLatestRoleImpl : RoleBaseSchemaCreator
    {
        public VirtualMachineLatestRoleImpl() : base(typeof(ContentStoreVMAttributes), typeof(ContentStoreVMConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreVMAttributes" };
        }
    }
}
