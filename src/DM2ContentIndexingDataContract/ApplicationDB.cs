/*
 * Declares one member, ClientCapId, equal to 0.
 */
namespace DM2ContentIndexingDataContract
{
    public enum ApplicationDB
    {
        ClientCapId
    }
}
