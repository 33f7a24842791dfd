/*
 * Empty options type for content indexing policies; it has no fields.
 */
namespace TMMsgMsg
{
    public class ContentIndexingPolicyOption
    {
    }
}
