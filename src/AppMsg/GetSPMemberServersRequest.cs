/*
 * Empty request: it declares no fields, so sends no parameters.
 */
namespace AppMsg
{
    public class GetSPMemberServersRequest
    {
    }
}
