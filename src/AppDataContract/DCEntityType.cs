namespace AppDataContract
{
    /// <summary>
    /// Kinds numbered from 1, PLATFORM 1 through REVIEWSET 4, so 0 has no name.
    /// </summary>
    public enum DCEntityType
    {
        PLATFORM = 1,
        CATEGORY,
        SUBCATEGORY,
        REVIEWSET
    }
}
