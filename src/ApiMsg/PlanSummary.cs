namespace ApiMsg
{
    /// <summary>
    /// Summary whose only field is the plan entity.
    /// </summary>
    public class PlanSummary
    {
        public CvEntitiesMsg.PlanEntity plan;
    }
}
