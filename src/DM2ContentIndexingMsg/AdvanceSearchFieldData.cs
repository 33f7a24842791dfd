/*
 * One field of an advanced search form: container, guids, name and label, data type, UI control
 * type string, default and initial values, intra-field operators, selected flag, moniker type, and
 * record id and type.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AdvanceSearchFieldData
    {
        public string container;
        public string dataType;
        public List<CommonDataItem> defaultValues;
        public string fieldGuid;
        public string fieldLabel;
        public string fieldName;
        public string IndexProfileFieldGuid;
        public CommonDataItem initialDefaultValue;
        public List<CommonDataItem> intraFieldOperators;
        public bool isSelected;
        public MonikerType monikerType;
        public string recordId;
        public RecordType recordType;
        public string uiControlType;
    }
}
