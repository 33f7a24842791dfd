/*
 * Single member IPADBACKUPINFO, set to 1; the default value 0 has no name.
 */
namespace DM2ContentIndexingMsg
{
    public enum DocumentType
    {
        IPADBACKUPINFO = 1
    }
}
