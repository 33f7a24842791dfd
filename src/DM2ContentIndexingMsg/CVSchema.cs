/*
 * An index schema: unique key, default search field, field type names, and fixed and dynamic field
 * lists.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSchema
    {
        public string defaultSearchField;
        public List<CVSchemaField> dynSchemaFields;
        public List<string> fieldTypes;
        public List<CVSchemaField> schemaFields;
        public string uniqueKey;
    }
}
