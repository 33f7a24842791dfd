/*
 * Common metadata of a cloud object: eleven strings, two long times and an ACL policy. Each of
 * these fourteen value fields has its own same-named is...Set bool, so a new field needs a
 * matching flag.
 */
namespace IdxMetadataMsg
{
    public class CloudCommonMetadata
    {
        public bool isaccessTierChangeTimeSet, isaccessTierInferredSet, isaccessTierSet, isaclSet, isblobTypeSet, iscontentEncodingSet, iscontentLanguageSet, iscontentMD5Set, isexpiresSet, isleaseStateSet, isleaseStatusSet, isserverEncryptedSet, isserverSideEncryptionSet, isversionSet;
        public long accessTierChangeTime, expires;
        public ACLAccessControlPolicy acl;
        public string accessTier, accessTierInferred, blobType, contentEncoding, contentLanguage, contentMD5, leaseState, leaseStatus, serverEncrypted, serverSideEncryption, version;
    }
}
