// Stand-in for the management server's row attribute filters.
namespace DM2WebDB
{
    public enum EDMAttribute
    {
        ALL,
        NONE,
        DEFAULT,
        All,
        None,
        NA
    }
}
