/*
 * Carries the context and action ids, with the method's arguments as an untyped object array.
 */
namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of MessageRouter.RouteMessage.</summary>
    public class RouteMessageRequest
    {
        public string contextId;
        public string actionId;
        public object[] methodArgs;
    }
}
