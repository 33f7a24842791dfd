// Stand-in for the management server's export-job states.
namespace DM2WebDB
{
    public enum EDMJobState
    {
    }
}
