/*
 * Names an external group with a flag for excluding it.
 */
namespace DM2ContentIndexingDataContract
{
    public class ExternalGroupDetailsAndCapabilities
    {
        public string groupName;
        public bool exclude;
    }
}
