namespace DM2WebLib.Query_XML_Classes
{
    /// <summary>Part of a search query that src/ creates but does not fill.</summary>
    public class FilesAdvanced
    {
    }
}
