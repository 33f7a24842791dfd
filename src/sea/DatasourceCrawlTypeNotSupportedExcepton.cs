/*
 * Exception for an unsupported datasource crawl type, carrying only a message.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class DatasourceCrawlTypeNotSupportedExcepton : Exception
    {
        public DatasourceCrawlTypeNotSupportedExcepton(string message) : base(message)
        {
        }
    }
}
