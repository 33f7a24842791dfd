/*
 * Exception for a datasource property that cannot be found, keeping the property name beside the
 * message.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourcePropertyNotFound : Exception
    {
        public DatasourcePropertyNotFound(string propertyName, string message) : base(message)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
