/*
 * Service principal fields: an enabled switch and eight descriptive strings.
 */
namespace IdxMetadataMsg
{
    public class AzureADServicePrincipalData
    {
        public bool accountEnabled;
        public string appDisplayName, appOwnerOrgId, applicationId, homePageUrl, publisherName, replyUrls, servicePrincipalNames, tags;
    }
}
