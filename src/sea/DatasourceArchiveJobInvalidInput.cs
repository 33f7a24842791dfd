/*
 * Exception for rejected archive job input; FSCriteriaArchiveJobManager throws it with a message.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourceArchiveJobInvalidInput : Exception
    {
        public DatasourceArchiveJobInvalidInput(string message) : base(message)
        {
        }
    }
}
