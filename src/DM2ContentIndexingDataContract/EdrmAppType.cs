/*
 * Serializes an app type's id and name as XML attributes rather than elements.
 */
using System.Xml.Serialization;

namespace DM2ContentIndexingDataContract
{
    public class EdrmAppType
    {
        [XmlAttribute]
        public int id;
        [XmlAttribute]
        public string name;
    }
}
