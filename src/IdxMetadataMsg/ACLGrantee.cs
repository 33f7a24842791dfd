/*
 * Grantee given by display name, ID or email, each beside an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class ACLGrantee
    {
        public bool isDisplayNameSet, isIDSet, isEmailAddressSet;
        public string DisplayName, ID, EmailAddress;
    }
}
