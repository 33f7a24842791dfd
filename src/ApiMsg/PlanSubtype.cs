namespace ApiMsg
{
    /// <summary>
    /// Both members equal 0, so either name reads and writes the same value.
    /// </summary>
    public enum PlanSubtype
    {
        NONE = 0,
        ce_plansubtype_unknown = 0
    }
}
