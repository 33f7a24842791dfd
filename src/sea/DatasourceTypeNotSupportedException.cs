/*
 * Exception for an unsupported datasource type, carrying only a message.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourceTypeNotSupportedException : Exception
    {
        public DatasourceTypeNotSupportedException(string message) : base(message)
        {
        }
    }
}
