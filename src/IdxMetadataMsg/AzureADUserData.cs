/*
 * User profile: an enabled switch, a nullable sourceType where null differs from 0, and seventeen
 * strings.
 */
namespace IdxMetadataMsg
{
    public class AzureADUserData
    {
        public bool accountEnabled;
        public int? sourceType;
        public string businessPhones, city, companyName, country, department, givenName, jobTitle, mobilePhone, officeLocation, ownedObjects, postalCode, proxyAddresses, state, streetAddress, surName, userPrincipalName, userType;
    }
}
