/*
 * Empty response type: it declares no fields and carries no data.
 */
namespace AppMsg
{
    public class DCSaveLookupEntityResp
    {
    }
}
