/*
 * Gives the base creator the index-logs role table and config attribute, and names the single
 * shared table ContentStoreFsIdxLogs, which is merged before the role table.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of index logs.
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
