/*
 * Collection versions fixed at 1 and 2; zero, the default, names no member.
 */
namespace DM2ContentIndexingMsg
{
    public enum AppCollectionVersion
    {
        AppCollectionVersion_V1 = 1,
        AppCollectionVersion_V2 = 2
    }
}
