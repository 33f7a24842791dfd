/*
 * Asks for subclient properties by associations, list options and extended filter.
 */
namespace AppMsg
{
    public class GetSubClientPropertiesRequest
    {
        public Associations association;
        public ListOptions filterOptions;
        public ExtendedSubClientFilter extendedFilter;
    }
}
