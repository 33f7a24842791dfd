/*
 * Holds a property name, a second name string and a value string.
 */
namespace DM2ContentIndexingMsg
{
    public class SEProperty
    {
        public string propertyName;
        public string propertyNameSEA;
        public string propertyValue;
    }
}
