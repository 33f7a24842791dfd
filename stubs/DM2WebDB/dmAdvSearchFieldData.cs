// Stand-in for the management server's advanced-search fields table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAdvSearchFieldData
    {
        public enum Columns
        {
            FieldGuid,
            FieldName,
            FieldLabel,
            DataType,
            Container,
            MonikerType,
            InitialDefaultValue,
            IndexProfileFieldGuid,
            IntraFieldOperators,
            UIControlType,
            DefaultValues
        }

        public DataTable GetAdvSearchFieldData(string viewName, int groupId)
        {
            return WebDbStore.EnumTable(typeof(Columns), WebDbStore.Select("advSearchField", "viewName", viewName, "groupId", groupId),
                Columns.DataType, typeof(string), Columns.UIControlType, typeof(string), Columns.FieldGuid, typeof(string), Columns.IndexProfileFieldGuid, typeof(string));
        }
    }
}
