namespace ApiMsg
{
    /// <summary>
    /// Plan with a summary, CI policy, eDiscovery info and a separate flag.
    /// </summary>
    public class PlanInfo
    {
        public bool iseDiscoveryInfoSet;
        public PlanEDiscoveryInfo eDiscoveryInfo;
        public PlanSummary summary;
        public PlanCIPolicy ciPolicy;
    }
}
