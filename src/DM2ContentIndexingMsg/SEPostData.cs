/*
 * Holds CSV, JSON and XML data objects beside an SEPostType value.
 */
namespace DM2ContentIndexingMsg
{
    public class SEPostData
    {
        public SECSVData csvData;
        public SEJSONData jsonData;
        public SEPostType postType;
        public SEXMLData xmlData;
    }
}
