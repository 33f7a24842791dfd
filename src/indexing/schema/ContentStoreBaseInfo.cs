/*
 * Abstract base that keeps the current role schema request and makes every subclass supply its
 * type name.
 */
using System;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public abstract class ContentStoreBaseInfo
    {
        protected RoleSchemaReqInfo currentRequestInfo;

        protected abstract String GetTypeName(); 
    }
}
