/*
 * Holds one configuration property as a name and a string value.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class BasePropertyObject
    {
        public string name;
        public string value;
    }
}
