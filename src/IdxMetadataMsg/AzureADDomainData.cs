/*
 * Five domain status switches plus authentication, availability and supported-services strings.
 */
namespace IdxMetadataMsg
{
    public class AzureADDomainData
    {
        public bool isAdminManaged, isDefault, isInitial, isRoot, isVerified;
        public string authenticationType, availabilityStatus, supportedServices;
    }
}
