/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace DM2ContentIndexingMsg
{
    public class ProxyRoleResp
    {
    }
}
