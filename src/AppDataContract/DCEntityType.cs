namespace AppDataContract
{
    public enum DCEntityType
    {
    }
}
