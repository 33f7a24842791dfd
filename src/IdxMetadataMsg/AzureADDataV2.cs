/*
 * Record of one directory object. objType gives its kind, commonData holds the shared fields, and
 * one typed block per kind sits alongside. Nothing here requires that only the block matching
 * objType is filled.
 */
namespace IdxMetadataMsg
{
    public class AzureADDataV2
    {
        public AzureADObjectType objType;
        public AzureADCommonData commonData;
        public AzureADUserData userData;
        public AzureADGroupData groupData;
        public AzureADDomainData domainData;
        public AzureADTenantData tenantData;
        public AzureADApplicationData applicationData;
        public AzureADServicePrincipalData servicePrincipalData;
        public AzureADDirectoryRolesData dirRolesData;
        public AzureADDirRoleTemplateData dirRoleTemplateData;
        public AzureADSubscribedSKUData subscribedSKUData;
    }
}
