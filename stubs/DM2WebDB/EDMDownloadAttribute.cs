// Stand-in for the management server's download attributes.
namespace DM2WebDB
{
    public enum EDMDownloadAttribute
    {
        none,
        NONE = none,
        INDEXED,
        hide_in_index
    }
}
