/*
 * One licensing entry identified by an SMTP address string.
 */
namespace IndexingMsg
{
    public class ExchangeIdxLicensingStats
    {
        public string smtpAddress;
    }
}
