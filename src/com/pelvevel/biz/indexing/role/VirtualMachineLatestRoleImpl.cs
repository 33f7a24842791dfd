using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    /// <summary>
    /// Role of the collections of virtual machines.
    /// </summary>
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
