namespace ApiMsg
{
    public enum PlanType
    {
    }
}
