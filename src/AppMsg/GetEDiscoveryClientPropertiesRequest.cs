/*
 * Requests eDiscovery client properties by client, subtype and list options; an unset subtype
 * defaults to GDPR.
 */
namespace AppMsg
{
    public class GetEDiscoveryClientPropertiesRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public ListOptions filterOptions;
        public CvEntitiesMsg.ClientEntity eDiscoveryClient;
        public EDiscoverySubType eDiscoverySubType;
    }
}
