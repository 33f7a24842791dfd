// Stand-in for the management server's container-export states.
namespace DM2WebDB
{
    public enum eExportStatus
    {
        UNKNOWN,
        STARTED,
        COMPLETED,
        FAILED
    }
}
