/*
 * Record of one D365 object: ids, names and owners as strings, times and flags as longs, and an
 * object type.
 */
namespace IdxMetadataMsg
{
    public class D365Data
    {
        public long createdTime, deletedTime, flags;
        public string contenthash, createdByGuid, createdByName, displayName, entityId, entityName, id, instanceId, instanceName, internalDetails, modifiedByGuid, modifiedByName, name, ownerGuid, ownerName;
        public D365ObjectType type;
    }
}
