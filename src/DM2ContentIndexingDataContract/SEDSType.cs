/*
 * Data source kinds with implicit values 0 to 7; reordering members would change their numbers.
 */
namespace DM2ContentIndexingDataContract
{
    public enum SEDSType
    {
        CloudApp_Email,
        ComplianceAudit,
        DOWNLOAD_CENTER_AUDIT_REPORT,
        DsTypeNone,
        EXTENDED_CLASS_EDiscoveryFederatedDataSource,
        OfficeOneDrive,
        USER_WITH_SMTP_SCHEMA,
        undefined
    }
}
