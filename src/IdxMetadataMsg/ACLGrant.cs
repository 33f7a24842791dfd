/*
 * One grantee with a permission string, each beside an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class ACLGrant
    {
        public bool isGranteeSet, isPermissionSet;
        public ACLGrantee Grantee;
        public string Permission;
    }
}
