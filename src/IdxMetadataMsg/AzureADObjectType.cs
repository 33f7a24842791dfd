/*
 * Nine object kinds numbered 0 to 8, plus the aliases USER, GROUP and SERVICEPRINCIPAL, which
 * reuse values 0, 1 and 3. Because the aliases share values, ToString on those values may return
 * either name.
 */
namespace IdxMetadataMsg
{
    public enum AzureADObjectType
    {
        AzureADObjectUser = 0,
        AzureADObjectGroup = 1,
        AzureADObjectApplication = 2,
        AzureADObjectServicePrincipal = 3,
        AzureADObjectDomain = 4,
        AzureADObjectTenant = 5,
        AzureADObjectDirectoryRoles = 6,
        AzureADObjectDirectoryRoleTemplate = 7,
        AzureADObjectSubscribedSKU = 8,
        USER = 0,
        GROUP = 1,
        SERVICEPRINCIPAL = 3
    }
}
