/*
 * Asks for instance properties by associations and list options.
 */
namespace AppMsg
{
    public class GetInstancePropertiesRequest
    {
        public Associations association;
        public ListOptions filterOptions;
    }
}
