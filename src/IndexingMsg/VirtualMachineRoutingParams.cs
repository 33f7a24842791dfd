/*
 * Holds two string ids, vmUuid and turboGuid.
 */
namespace IndexingMsg
{
    public class VirtualMachineRoutingParams
    {
        public string vmUuid, turboGuid;
    }
}
