/*
 * Exception for a datasource that is missing, carrying only a message.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourceNotFoundException : Exception
    {
        public DatasourceNotFoundException(string message) : base(message)
        {
        }
    }
}
