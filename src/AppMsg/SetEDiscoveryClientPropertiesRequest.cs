/*
 * Sends eDiscovery client properties to set, with processing instruction info.
 */
namespace AppMsg
{
    public class SetEDiscoveryClientPropertiesRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public EDiscoveryClientProperties eDiscoveryClientProp;
    }
}
