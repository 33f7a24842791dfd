/*
 * Describes an admin preference field's defaults: data type, field name, default value list,
 * initial default value and UI control type.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AdminPrefDefaultValue
    {
        public string dataType;
        public List<dataitemdetails.DataItemObject> defaultValues;
        public string fieldName;
        public dataitemdetails.DataItemObject initialDefaultValue;
        public eUIControlType UIControlType;
    }
}
