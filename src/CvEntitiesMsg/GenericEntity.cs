/*
 * Identifies an entity through one wide set of fields: a _type_, a long entityType, many int ids,
 * unsigned permission and workflow ids, several names and EntityFlags. Ints left unset stay 0 and
 * strings stay null.
 */
namespace CvEntitiesMsg
{
    public class GenericEntity
    {
        public EntityType _type_;
        public long entityType;
        public int entityId, clientId, clientGroupId, subclientId, instanceId, backupsetId, seaDataSourceId, storagePolicyId, mediaAgentId, applicationId, groupId, userGroupId, userId, reviewSetId;
        public uint permissionId, workflowId;
        public string clientName, backupsetName, permissionName, userName, userGUID, instanceName;
        public EntityFlags flags;
    }
}
