/*
 * Asks for one operation on one configuration property, giving the property, its
 * ConfigPropertyType, an ApiOperationType and an int status.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class PropertyRequestWrapper
    {
        public BasePropertyObject componentInfo;
        public ConfigPropertyType configPropertyType;
        public ApiOperationType operationType;
        public int status;
    }
}
