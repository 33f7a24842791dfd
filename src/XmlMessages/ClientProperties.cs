/*
 * Client properties; the data-cube pseudo-client type, value 0, is the only member.
 */
namespace XmlMessages
{
    public enum ClientProperties
    {
        PSEUDOCLIENTTYPE_DATACUBE = 0
    }
}
