/*
 * Declares an empty response type with no fields.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2GenericResp
    {
    }
}
