/*
 * Advanced find options of the web service: flags, plus a copy precedence number and an owners
 * string.
 */
namespace databrowseDataContract
{
    public class WebServiceFindAdvancedOption
    {
        public bool browseOnlyVolumes;
        public bool caseInSensitive;
        public int copyPrecedence;
        public bool imageBrowsing;
        public bool includeAgedData;
        public string owners;
        public bool sample;
        public bool useExactIndex;
        public bool viewAllVersion;
    }
}
