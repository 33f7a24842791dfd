/*
 * Application fields held as strings plus a long creation time.
 */
namespace IdxMetadataMsg
{
    public class AzureADApplicationData
    {
        public long createdDateTime;
        public string applicationId, homePageUrl, identifiierUris, logoutUrl, redirectUris, supportedTypes, tags;
    }
}
