/*
 * Identifies a plan by id and name.
 */
namespace CvEntitiesMsg
{
    public class PlanEntity
    {
        public int planId;
        public string planName;
    }
}
