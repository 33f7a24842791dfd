/*
 * Names one mailbox item to delete by its object type and path.
 */
namespace IdaMsg
{
    public class ItemToDeleteFromMbx
    {
        public databrowseMsg.ObjectType objectType;
        public string itemPath;
    }
}
