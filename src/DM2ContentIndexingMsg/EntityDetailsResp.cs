/*
 * Declares an empty response class with no members.
 */
namespace DM2ContentIndexingMsg
{
    public class EntityDetailsResp
    {
    }
}
