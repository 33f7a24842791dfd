/*
 * Plan config states valued 0 to 3, where PLAN_CONFIG aliases Unknown at value 0.
 */
namespace com.pelvevel.biz.sea
{
    public enum PlanConfig
    {
        Unknown = 0,
        EntityOrContentExtractionEnabled = 1,
        EntityAndContentExtractionDisabled = 2,
        IgnoreCheck = 3,
        PLAN_CONFIG = Unknown
    }
}
