/*
 * Entity kinds numbered from one: PLATFORM 1, CATEGORY 2, SUBCATEGORY 3, REVIEWSET 4.
 */
namespace DM2WebLib
{
    public enum DCEntityType
    {
        PLATFORM = 1,
        CATEGORY,
        SUBCATEGORY,
        REVIEWSET
    }
}
