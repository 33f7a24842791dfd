// Stand-in for the management server's row object: column values set before an insert and read after it.
using System;
using System.Collections.Generic;

namespace DM2WebDB
{
    public abstract class dbBase
    {
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string column]
        {
            get
            {
                object value;
                return values.TryGetValue(column, out value) ? value : DBNull.Value;
            }
            set { values[column] = value; }
        }
    }
}
