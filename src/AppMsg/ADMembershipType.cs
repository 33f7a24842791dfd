namespace AppMsg
{
    /// <summary>
    /// Membership kinds, direct or transitive, numbered in declared order from 0 upward.
    /// </summary>
    public enum ADMembershipType
    {
        DIRECTGROUP,
        DIRECTGROUPMEMBERS,
        DIRECTROLE,
        DIRECTROLEMEMBERS,
        TRANSITIVEGROUPOWNERS,
        TRANSITIVEGROUPS,
        TRANSITIVEROLEOWNERS,
        TRANSITIVEROLES
    }
}
