// Stand-in for the management server's database-parameter names.
namespace DM2WebDB
{
    public enum ApplicationDB
    {
        ClientCapId
    }
}
