namespace AppMsg
{
    /// <summary>
    /// Response with media agent and index server client entities, a cloud id, a role-configured
    /// flag and an error.
    /// </summary>
    public class AdvancedIndexingPreProcessResponseEx
    {
        public CvEntitiesMsg.ClientEntity mediaAgentInfo;
        public CvEntitiesMsg.ClientEntity indexServerClient;
        public int indexServerCloudId;
        public bool isRoleConfigured;
        public GenericResp genericError;
    }
}
