/*
 * Email indexing settings of an exact-search switch and a preview directory, which is null by
 * default.
 */
namespace IdaMsg
{
    public class EmailContentIndexingProps
    {
        public bool enableExactSearch;
        public FilePath previewPathDir;
    }
}
