/*
 * Plain data holders for a search schema: CVSchemaLocal carries two lists of CVSchemaFieldLocal
 * entries (schemaFields and dynSchemaFields), the field type names, the uniqueKey and the
 * defaultSearchField, while each CVSchemaFieldLocal carries one field's name, type, boolean flags
 * and a copyFields list. Neither class has any behavior.
 */
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public class CVSchemaLocal
    {
        public List<CVSchemaFieldLocal> schemaFields;
        public List<CVSchemaFieldLocal> dynSchemaFields;
        public List<string> fieldTypes;
        public string uniqueKey;
        public string defaultSearchField;
    }

    public class CVSchemaFieldLocal
    {
        public String fieldName;
        public string type;
        public bool indexed;
        public bool stored;
        public bool multiValued;
        public bool required;
        public bool termVectors;
        public bool omitNorms;
        public bool omitPositions;
        public bool omitTermFreqAndPositions;
        public bool skipdelete;
        public bool dynamicField;
        public bool searchDefault;
        public bool autocomplete;
        public bool spellcheck;
        public bool docValues;
        public List<string> copyFields;
    }
    
}
