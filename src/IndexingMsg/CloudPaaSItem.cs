/*
 * Backup item record holding identity strings, archive file position, size, times and status.
 * Twenty-five is...Set bools track the fields, while versionGuid, objectGuid and offset have none.
 * The flag isisExternalSet pairs with the bool value isExternal, so a new field needs both a value
 * and a matching flag.
 */
namespace IndexingMsg
{
    public class CloudPaaSItem
    {
        public string versionGuid, objectGuid, backupTagName, backupTagOCID, serviceName, serviceOCID, createdBy, identityDomain, compartmentName, compartmentOCID, dbSystemName, dbSystemOCID, dbHomeName, dbHomeOCID, dbNodeName, dbNodeOCID, location, metadata;
        public uint afileNumber, flags;
        public long offset, sizeInBytes, backupStartTime, backupEndTime;
        public int backupStatus;
        public bool isExternal, keepForever, localCopy;
        public bool isafileNumberSet, isbackupStatusSet, isbackupTagNameSet, isbackupTagOCIDSet, isisExternalSet, iskeepForeverSet, islocalCopySet, isserviceNameSet, isserviceOCIDSet, iscreatedBySet, isidentityDomainSet, iscompartmentNameSet, iscompartmentOCIDSet, isdbSystemNameSet, isdbSystemOCIDSet, isdbHomeNameSet, isdbHomeOCIDSet, isdbNodeNameSet, isdbNodeOCIDSet, islocationSet, issizeInBytesSet, ismetadataSet, isflagsSet, isbackupStartTimeSet, isbackupEndTimeSet;
    }
}
