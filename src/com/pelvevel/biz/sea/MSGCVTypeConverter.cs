using System;
using System.Data;

namespace com.pelvevel.biz.sea
{
    public static class MSGCVTypeConverter
    {
        // The column's value as T; defaultValue when the row has no such column or the value is null.
        public static T GetValueDef<T>(this DataRow row, string column, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return defaultValue;
            }
            object value = row[column];
            if (value is T typed)
            {
                return typed;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target);
        }
    }
}
