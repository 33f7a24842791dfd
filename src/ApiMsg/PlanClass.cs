namespace ApiMsg
{
    public enum PlanClass
    {
        STORAGE_POLICY = 1,
        File_System_Plan = 2,
        ce_planclass_data_governance = 3
    }
}
