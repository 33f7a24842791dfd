namespace ApiMsg
{
    /// <summary>
    /// Wrapper whose only field holds the CI policy detail.
    /// </summary>
    public class PlanCIPolicy
    {
        public PlanCIPolicyDetail detail;
    }
}
