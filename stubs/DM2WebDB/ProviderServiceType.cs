// Stand-in for the management server's identity-provider service types.
namespace DM2WebDB
{
    public enum ProviderServiceType
    {
        NONE,
        USER
    }
}
