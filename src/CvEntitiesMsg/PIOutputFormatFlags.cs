/*
 * Holds two output switches: ignore unknown tags and skip conversion from id to name.
 */
namespace CvEntitiesMsg
{
    public class PIOutputFormatFlags
    {
        public bool ignoreUnknownTags, skipIdToNameConversion;
    }
}
