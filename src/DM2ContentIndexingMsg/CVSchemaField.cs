/*
 * One index schema field: its name, type name and copy fields, with bool settings for dynamic,
 * indexed, stored, multi-valued, required, doc values, norms, positions, term vectors, spellcheck,
 * autocomplete and more, each false unless set.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSchemaField
    {
        public bool autocomplete;
        public List<string> copyFields;
        public bool docValues;
        public bool dynamicField;
        public string fieldName;
        public bool indexed;
        public bool multiValued;
        public bool omitNorms;
        public bool omitPositions;
        public bool omitTermFreqAndPositions;
        public bool required;
        public bool searchDefault;
        public bool skipdelete;
        public bool spellcheck;
        public bool stored;
        public bool termVectors;
        public string type;
    }
}
