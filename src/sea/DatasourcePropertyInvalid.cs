/*
 * Exception for an invalid datasource property; it keeps the property name separate from the
 * message so callers can read it.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourcePropertyInvalid : Exception
    {
        public DatasourcePropertyInvalid(string propertyName, string message) : base(message)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
