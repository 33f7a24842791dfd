/*
 * Declares QueryManagement, a public class with no fields or methods.
 */
namespace DM2WebBusiness
{
    public class QueryManagement
    {
    }
}
