/*
 * Summarises a schema: the default search field, field details keyed by string, the Solr field
 * data type names and the copy-field rules.
 */
using System.Collections.Generic;

namespace CVInfoRetrievalService.DataContract
{
    public class SchemaInfo
    {
        public string DefaultSearchFieldName;
        public Dictionary<string, SchemaFieldInfo> SchemaField;
        public List<string> SolrFieldDataType;
        public List<SolrCopyField> solrCopyfield;
    }
}
