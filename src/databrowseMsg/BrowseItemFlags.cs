/*
 * Flags of a browse entry; its one field marks a file.
 */
namespace databrowseMsg
{
    public class BrowseItemFlags
    {
        public bool file;
    }
}
