/*
 * Turns a role request into one schema request and two configuration change requests for the
 * role's collection. A subclass passes its role table and config attribute types to the
 * constructor and lists the shared table names. Init stores the request. GetSchemaRequest builds
 * every discovered table by reflection and merges the named ones, then the role table, into
 * name-keyed maps. The two config methods delegate to a config attribute that is built on first
 * use. Call Init first for each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.schema;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.role
{
    // Builds the schema and the configuration changes of a role's collection: the schema is the union of the attribute tables the role names plus the role's own table, whose unique key is the collection's; the configuration changes come from the role's config attribute.
    public abstract class RoleBaseSchemaCreator : IRoleBaseSchema
    {
        /// <summary>
        /// Found once per process by scanning the assembly of ContentStoreAttribute for concrete
        /// subclasses with a public constructor that takes a ContentStoreSchemaReq. A table without
        /// that constructor is never built, so naming it in GetSchemaAttribute has no effect.
        /// </summary>
        private static readonly List<Type> attributeTableTypes = typeof(ContentStoreAttribute).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(ContentStoreAttribute).IsAssignableFrom(t) && t.GetConstructor(new[] { typeof(ContentStoreSchemaReq) }) != null)
            .ToList();

        private readonly Type roleAttributeType;
        private readonly Type configAttributeType;
        private RoleSchemaReqInfo reqInfo;
        /// <summary>
        /// Built on first use and kept until the next Init, so Pre- and PostSchemaConfigChange of
        /// one request work on the same instance.
        /// </summary>
        private IContentStoreConfigAttribute configAttribute;

        protected RoleBaseSchemaCreator(Type roleAttributeType, Type configAttributeType)
        {
            this.roleAttributeType = roleAttributeType;
            this.configAttributeType = configAttributeType;
        }

        // Type names of the attribute tables the role's schema is made of.
        protected abstract HashSet<string> GetSchemaAttribute();

        public void Init(RoleSchemaReqInfo reqInfo)
        {
            this.reqInfo = reqInfo;
            configAttribute = null;
        }

        public SchemaRequest GetSchemaRequest()
        {
            ContentStoreSchemaReq schemaReq = new ContentStoreSchemaReq { currentReqInfo = reqInfo };
            HashSet<string> tableNames = GetSchemaAttribute();
            Dictionary<string, FieldObject> fields = new Dictionary<string, FieldObject>();
            Dictionary<string, FieldObject> dynamicFields = new Dictionary<string, FieldObject>();
            Dictionary<string, CopyFieldObject> copyFields = new Dictionary<string, CopyFieldObject>();
            // Built before the loop, and its type is skipped in the scan, so its fields are merged
            // exactly once, after those of the shared tables.
            ContentStoreAttribute roleTable = (ContentStoreAttribute)Activator.CreateInstance(roleAttributeType, schemaReq);
            foreach (Type tableType in attributeTableTypes.Where(t => t != roleAttributeType))
            {
                ContentStoreAttribute table = (ContentStoreAttribute)Activator.CreateInstance(tableType, schemaReq);
                // Every discovered table is constructed, but only those whose TypeName is in the
                // subclass's set contribute fields; an empty set leaves only the role table.
                if (tableNames.Contains(table.TypeName))
                {
                    table.PopulateSchemaInfo(fields, dynamicFields, copyFields);
                }
            }
            roleTable.PopulateSchemaInfo(fields, dynamicFields, copyFields);
            FieldObject uniqueKey = roleTable.GetUniqueKeyField();
            // Stored by indexer, so it replaces any field of the same name that a table added; the
            // schema holds exactly one entry under the key's name.
            fields[uniqueKey.fieldName] = uniqueKey;
            // Without Init, or with no data source in the request, the cloud id is 0 and the
            // collection name is null.
            return new SchemaRequest
            {
                cloudId = reqInfo?.dsInfo?.cloudID ?? 0,
                collectionName = reqInfo?.dsInfo?.actualCoreName,
                fieldObjects = fields.Values.ToList(),
                dynamicFieldObjects = dynamicFields.Values.ToList(),
                copyFieldObjects = copyFields.Values.ToList()
            };
        }

        public ConfigRequestWrapper PreSchemaConfigChange()
        {
            return GetConfigAttribute().PreSchemaConfigChange();
        }

        public ConfigRequestWrapper PostSchemaConfigChange()
        {
            return GetConfigAttribute().PostSchemaConfigChange();
        }

        // The role's config attribute, measured against an empty configuration: every component is sent as new.
        private IContentStoreConfigAttribute GetConfigAttribute()
        {
            if (configAttribute == null)
            {
                configAttribute = (IContentStoreConfigAttribute)Activator.CreateInstance(configAttributeType,
                    new ContentStoreConfigReq { iConfig = new ConfigInfo(), currentReqInfo = reqInfo });
            }
            return configAttribute;
        }
    }
}
