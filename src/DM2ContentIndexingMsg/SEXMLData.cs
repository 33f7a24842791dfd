/*
 * Wraps a single XML text string in an object.
 */
namespace DM2ContentIndexingMsg
{
    public class SEXMLData
    {
        public string xmlString;
    }
}
