/*
 * Records one schema field's name and type, with Boolean settings for indexing, storage, doc
 * values, multiple values and dynamic status.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class SchemaFieldInfo
    {
        public bool IsDocValueEnabled;
        public bool IsDynamicBase;
        public bool IsDynamicField;
        public bool IsIndexed;
        public bool IsMultiValued;
        public bool IsStored;
        public string Name;
        public string Type;
    }
}
