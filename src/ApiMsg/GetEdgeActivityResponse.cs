/*
 * Response message that declares no fields, so it carries no data.
 */
namespace ApiMsg
{
    public class GetEdgeActivityResponse
    {
    }
}
