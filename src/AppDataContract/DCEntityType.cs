namespace AppDataContract
{
    public enum DCEntityType
    {
        REVIEWSET
    }
}
