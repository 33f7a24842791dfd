/*
 * Wraps a single JSON text string in an object.
 */
namespace DM2ContentIndexingMsg
{
    public class SEJSONData
    {
        public string jsonString;
    }
}
