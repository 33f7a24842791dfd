/*
 * Response type with no members, so it carries no data.
 */
namespace IdaMsg
{
    public class GetCloudAppAssociationsResp
    {
    }
}
