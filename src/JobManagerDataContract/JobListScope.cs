/*
 * Scopes that limit whose jobs a job list query returns.
 */
namespace JobManagerDataContract
{
    public enum JobListScope
    {
        ALL_CELLS,
        OWNED,
        REQUEST_GROUP_JOBS,
        active
    }
}
