/*
 * Asks for backup set properties by associations and list options.
 */
namespace AppMsg
{
    public class GetBackupsetPropertiesRequest
    {
        public Associations association;
        public ListOptions filterOptions;
    }
}
