/*
 * Plan entity type enum; PLAN_ENTITY_TYPE is its only member.
 */
namespace AppMsg
{
    public enum PlanEntityType
    {
        PLAN_ENTITY_TYPE
    }
}
