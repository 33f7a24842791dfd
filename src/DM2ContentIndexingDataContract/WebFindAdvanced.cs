/*
 * Find options: case-insensitive flag, owners string and sample flag.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebFindAdvanced
    {
        public bool caseInSensitive;
        public string owners;
        public bool sample;
    }
}
