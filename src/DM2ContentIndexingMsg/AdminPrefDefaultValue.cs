using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AdminPrefDefaultValue
    {
        public string dataType;
        public List<DataItemObject> defaultValues;
        public string fieldName;
        public DataItemObject initialDefaultValue;
        public eUIControlType UIControlType;
    }
}
