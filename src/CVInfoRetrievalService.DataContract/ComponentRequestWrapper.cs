/*
 * Asks for one operation on one configuration component, giving the component, its
 * ConfigComponentName, an ApiOperationType and an int status.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class ComponentRequestWrapper
    {
        public BaseComponentObject componentInfo;
        public ConfigComponentName configComponent;
        public ApiOperationType operationType;
        public int status;
    }
}
