/*
 * Declares no fields; unlike GenericEntityResponse it carries no data.
 */
namespace AppMsg
{
    public class GenericEntityResp
    {
    }
}
