// Stand-in for the client kinds of the outside network client library (tunnels through firewalls).
namespace DM2WebLib
{
    public enum NetworkClientType
    {
        SEA
    }
}
