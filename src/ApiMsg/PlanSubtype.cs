namespace ApiMsg
{
    public enum PlanSubtype
    {
    }
}
