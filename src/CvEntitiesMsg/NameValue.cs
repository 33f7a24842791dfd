/*
 * Pairs a string name with a string value.
 */
namespace CvEntitiesMsg
{
    public class NameValue
    {
        public string name, value;
    }
}
