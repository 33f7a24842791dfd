namespace ApiMsg
{
    public enum PlanClass
    {
    }
}
