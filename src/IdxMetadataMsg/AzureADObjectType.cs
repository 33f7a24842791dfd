namespace IdxMetadataMsg
{
    public enum AzureADObjectType
    {
        AzureADObjectUser = 1,
        AzureADObjectGroup = 2,
        AzureADObjectApplication = 3,
        AzureADObjectServicePrincipal = 4,
        AzureADObjectDomain = 5,
        AzureADObjectTenant = 6,
        AzureADObjectDirectoryRoles = 7,
        AzureADObjectDirectoryRoleTemplate = 8,
        AzureADObjectSubscribedSKU = 9,
        USER = 1,
        GROUP = 2,
        SERVICEPRINCIPAL = 4
    }
}
