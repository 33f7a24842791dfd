using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    /// <summary>
    /// Role of the collections of index logs.
    /// </summary>
    public class FsIdxLogsRoleImpl : RoleBaseSchemaCreator
    {
        public FsIdxLogsRoleImpl() : base(typeof(ContentStoreFsIdxLogsAttributes), typeof(ContentStoreFsIdxLogsConfigAttributes))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFsIdxLogs" };
        }
    }
}
