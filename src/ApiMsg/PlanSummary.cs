namespace ApiMsg
{
    public class PlanSummary
    {
        public PlanEntity plan;
    }
}
