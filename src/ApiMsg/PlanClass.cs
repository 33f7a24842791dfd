namespace ApiMsg
{
    /// <summary>
    /// Plan classes with the explicit values 0, 1 and 2.
    /// </summary>
    public enum PlanClass
    {
        STORAGE_POLICY = 0,
        File_System_Plan = 1,
        ce_planclass_data_governance = 2
    }
}
