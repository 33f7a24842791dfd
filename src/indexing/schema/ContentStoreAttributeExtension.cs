/*
 * Holds default field value strings and two content store contracts. One contract returns the
 * unique key field and fills caller-supplied dictionaries of fields, dynamic fields and copy
 * fields. The other supplies the config changes for before and after a schema change.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
using CVInfoRetrievalService.DataContract;


namespace com.pelvevel.biz.indexing.schema
{
    public struct DefaultFieldValue
    {
        public const string DATE_NOW = "NOW";
        public const string DEFAULT_ZERO = "0";
        public const string DEFAULT_TRUE = "true";
    }

    public interface IContentStoreAttribute
    {
        FieldObject GetUniqueKeyField();
        /// <summary>
        /// Add fields into our schema file(read from cache)
        /// </summary>
        void PopulateSchemaInfo(Dictionary<string, FieldObject> refFieldObjects, Dictionary<string, FieldObject> refDynFieldObjects,
            Dictionary<string, CopyFieldObject> refCopyFieldObjects);
    }

    public interface IContentStoreConfigAttribute
    {
        ConfigRequestWrapper PreSchemaConfigChange();
        ConfigRequestWrapper PostSchemaConfigChange();
    }
}
