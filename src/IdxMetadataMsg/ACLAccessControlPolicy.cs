/*
 * Owner and access list, each beside its own is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class ACLAccessControlPolicy
    {
        public bool isOwnerSet, isAccessControlListSet;
        public ACLGrantee Owner;
        public ACLAccessControlList AccessControlList;
    }
}
