namespace IdxMetadataMsg
{
    public class CloudCommonMetadata
    {
        public bool isaccessTierChangeTimeSet, isaccessTierInferredSet, isaccessTierSet, isaclSet, isblobTypeSet, iscontentEncodingSet, iscontentLanguageSet, iscontentMD5Set, isexpiresSet, isleaseStateSet, isleaseStatusSet, isserverEncryptedSet, isserverSideEncryptionSet, isversionSet;
        public long accessTierChangeTime, expires;
        public string accessTier, accessTierInferred, acl, blobType, contentEncoding, contentLanguage, contentMD5, leaseState, leaseStatus, serverEncrypted, serverSideEncryption, version;
    }
}
