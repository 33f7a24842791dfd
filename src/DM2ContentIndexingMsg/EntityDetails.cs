/*
 * Declares an empty class with no fields or methods.
 */
namespace DM2ContentIndexingMsg
{
    public class EntityDetails
    {
    }
}
