// Stand-in for the outside network client library that routes a URL through a firewall tunnel or
// proxy: no tunnel is configured here, so the URL is used directly.
namespace DM2WebLib
{
    public static class CvNetworkClient
    {
        public static string GetUri(string url, string proxyHost, NetworkClientType clientType)
        {
            return url;
        }
    }
}
