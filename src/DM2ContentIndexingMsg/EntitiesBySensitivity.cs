/*
 * Declares an empty class with no members.
 */
namespace DM2ContentIndexingMsg
{
    public class EntitiesBySensitivity
    {
    }
}
