/*
 * Seven options valued 0 to 6; EMAIL is 1 and FILE is 3.
 */
namespace DM2ContentIndexingMsg
{
    public enum DiscoveryOptions
    {
        BOTH,
        EMAIL,
        EmailServer,
        FILE,
        FileServer,
        FileServerAndEmailServer,
        Selected
    }
}
