namespace ApiMsg
{
    /// <summary>
    /// Both members are 0, so the two names are interchangeable.
    /// </summary>
    public enum PlanType
    {
        NONE = 0,
        ce_plantype_unknown = 0
    }
}
