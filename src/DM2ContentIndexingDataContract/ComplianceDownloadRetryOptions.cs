/*
 * Wraps one compliance download request as its only field.
 */
namespace DM2ContentIndexingDataContract
{
    public class ComplianceDownloadRetryOptions
    {
        public ComplianceDownloadRequest complianceData;
    }
}
