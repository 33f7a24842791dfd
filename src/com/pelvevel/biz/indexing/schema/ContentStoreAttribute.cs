/*
 * Collects one schema table's field declarations and merges them into maps the caller supplies. A
 * subclass fills three private maps, for plain fields, wildcard fields and copy rules, inside
 * PopulateSchema by calling the protected Add methods. PopulateSchemaInfo clears those maps, runs
 * PopulateSchema and then copies the results out. Plain and wildcard fields are replaced by key,
 * while copy rules for the same source are joined, so destinations declared by several tables add
 * up. The unique key field is built apart from these maps by GetUniqueKeyField.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    // Base of the schema attribute tables: each table declares its fields in PopulateSchema, and the role that builds a collection's schema collects them through PopulateSchemaInfo.
    public abstract class ContentStoreAttribute : ContentStoreBaseInfo, IContentStoreAttribute
    {
        /// <summary>
        /// Used unless a subclass overrides GetUniqueKeyFieldName.
        /// </summary>
        private const string DEFAULT_UNIQUE_KEY = "contentid";

        /// <summary>
        /// Scratch maps keyed by field name or pattern, refilled by PopulateSchema and cleared at
        /// the start of each PopulateSchemaInfo call.
        /// </summary>
        private readonly Dictionary<string, FieldObject> fieldObjects = new Dictionary<string, FieldObject>();
        private readonly Dictionary<string, FieldObject> dynamicFieldObjects = new Dictionary<string, FieldObject>();
        /// <summary>
        /// Keyed by source field; each entry lists the destination fields that source is copied
        /// into.
        /// </summary>
        private readonly Dictionary<string, CopyFieldObject> copyFieldObjects = new Dictionary<string, CopyFieldObject>();

        protected ContentStoreAttribute(ContentStoreSchemaReq schemaReq)
        {
            // The null-conditional leaves currentRequestInfo null when no schema request is
            // passed.
            currentRequestInfo = schemaReq?.currentReqInfo;
        }

        /// <summary>
        /// Runs once per PopulateSchemaInfo call, after the three maps are emptied, and declares
        /// the table's fields through the Add methods.
        /// </summary>
        protected abstract void PopulateSchema();

        // The table's type name, by which roles name the tables their schema is made of.
        internal string TypeName
        {
            get { return GetTypeName(); }
        }

        /// <summary>
        /// Override to key documents on another field; GetUniqueKeyField reads this on every call.
        /// </summary>
        protected virtual string GetUniqueKeyFieldName()
        {
            return DEFAULT_UNIQUE_KEY;
        }

        /// <summary>
        /// Built fresh on each call as a string field with the required features and the unique-key
        /// internal feature, named contentid by default.
        /// </summary>
        public FieldObject GetUniqueKeyField()
        {
            return new FieldObject
            {
                fieldName = GetUniqueKeyFieldName(),
                operation = FieldOperationType.ADD,
                datatype = SchemaDataType.String.ToString(),
                features = FeatureUtil.GetRequiredField(),
                internalFeature = FeatureUtil.GetUniqueKeyInternalFeature(),
                status = 1
            };
        }

        // Adds this table's fields to the given maps; a field declared twice keeps its last declaration.
        public void PopulateSchemaInfo(Dictionary<string, FieldObject> refFieldObjects, Dictionary<string, FieldObject> refDynFieldObjects,
            Dictionary<string, CopyFieldObject> refCopyFieldObjects)
        {
            // Clearing first keeps a second call on the same table from carrying over the previous
            // call's fields; it also drops anything added outside PopulateSchema.
            fieldObjects.Clear();
            dynamicFieldObjects.Clear();
            copyFieldObjects.Clear();
            PopulateSchema();
            Merge(fieldObjects, refFieldObjects);
            Merge(dynamicFieldObjects, refDynFieldObjects);
            // Copy rules are joined rather than overwritten, so a source that an earlier table
            // already copies keeps its old destinations and gains the new ones.
            foreach (KeyValuePair<string, CopyFieldObject> copy in copyFieldObjects)
            {
                if (refCopyFieldObjects.TryGetValue(copy.Key, out CopyFieldObject existing))
                {
                    // FindAll drops destinations already present before AddRange, e.g. existing
                    // [text] with incoming [text, content] becomes [text, content].
                    existing.addDestFieldNames.AddRange(copy.Value.addDestFieldNames.FindAll(d => !existing.addDestFieldNames.Contains(d)));
                }
                else
                {
                    // The table's own object goes into the shared map, so later tables append
                    // their destinations to this same instance.
                    refCopyFieldObjects[copy.Key] = copy.Value;
                }
            }
        }

        /// <summary>
        /// Overwrites target entries key by key; the source map is left as it is.
        /// </summary>
        private static void Merge(Dictionary<string, FieldObject> source, Dictionary<string, FieldObject> target)
        {
            foreach (KeyValuePair<string, FieldObject> field in source)
            {
                target[field.Key] = field.Value;
            }
        }

        // Status 1 marks a field of the role's template, as opposed to one a user added.
        protected void AddFieldObject(string fieldName, string dataType, FeatureList features, string defaultValue = null, int status = 1)
        {
            // Indexer assignment makes a repeated name in the same table replace the earlier
            // definition instead of throwing.
            fieldObjects[fieldName] = NewField(fieldName, dataType, features, defaultValue, status);
        }

        // A field whose name is a pattern with a wildcard ("*", "Risk_*").
        protected void AddDynamicFieldObject(string fieldPattern, string dataType, FeatureList features, string defaultValue = null, int status = 1)
        {
            // Keyed by the pattern itself, so two patterns differing only in text are two entries.
            dynamicFieldObjects[fieldPattern] = NewField(fieldPattern, dataType, features, defaultValue, status);
        }

        // Copies every source field into the destination field.
        protected void AddCopyFieldWithMultipleSource(string destFieldName, List<string> sourceFieldNames)
        {
            // Each source gets one rule, created on first use with status 1 and empty add and
            // remove lists; destination text with sources [title, body] yields title to [text] and
            // body to [text].
            foreach (string source in sourceFieldNames)
            {
                if (!copyFieldObjects.TryGetValue(source, out CopyFieldObject copy))
                {
                    copy = new CopyFieldObject { fieldName = source, status = 1, addDestFieldNames = new List<string>(), removeDestFieldNames = new List<string>() };
                    copyFieldObjects[source] = copy;
                }
                // Keeps a destination from being listed twice when the same source and destination
                // pair is declared again.
                if (!copy.addDestFieldNames.Contains(destFieldName))
                {
                    copy.addDestFieldNames.Add(destFieldName);
                }
            }
        }

        /// <summary>
        /// Every field built here is marked as an addition; the caller picks the status, 1 by
        /// default.
        /// </summary>
        private static FieldObject NewField(string fieldName, string dataType, FeatureList features, string defaultValue, int status)
        {
            return new FieldObject
            {
                fieldName = fieldName,
                operation = FieldOperationType.ADD,
                datatype = dataType,
                features = features,
                defaultValue = defaultValue,
                status = status
            };
        }
    }
}
