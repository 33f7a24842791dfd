/*
 * Gives the base creator the data source info role table and its own config attribute; the schema
 * merges one shared table, ContentStoreDataSourceInfo, and then the role table.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of data source crawl statistics.
    public class DataCubeDataSourceInfoRoleImpl : RoleBaseSchemaCreator
    {
        public DataCubeDataSourceInfoRoleImpl() : base(typeof(ContentStoreDataSourceInfoAttributes), typeof(ContentStoreDataSourceInfoConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreDataSourceInfo" };
        }
    }
}
