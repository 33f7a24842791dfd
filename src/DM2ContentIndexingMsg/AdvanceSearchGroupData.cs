/*
 * Groups AdvanceSearchFieldData entries under an id and name, with inter-field and intra-group
 * operator lists, a maxCount, selected and server-validation flags, and record id and type.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AdvanceSearchGroupData
    {
        public int groupID;
        public string groupName;
        public List<CommonDataItem> interFieldOperators;
        public List<CommonDataItem> intraGroupOperators;
        public bool isSelected;
        public int maxCount;
        public bool needServerValidation;
        public string recordId;
        public RecordType recordType;
        public List<AdvanceSearchFieldData> searchFieldData;
    }
}
