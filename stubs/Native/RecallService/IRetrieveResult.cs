// Stand-in for the native recall interface's result of a retrieve (Pelvevel.Messaging.RecallService).
namespace Pelvevel.Messaging.RecallService
{
    public interface IRetrieveResult
    {
        string CacheItemPath { get; }

        string CachePrimaryItemPath { get; }
    }
}
