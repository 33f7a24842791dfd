// Stand-in for the native recall interface's result of a restore (Pelvevel.Messaging.RecallService).
namespace Pelvevel.Messaging.RecallService
{
    public interface IRestoreResult
    {
        string RestoredItemId { get; }
    }
}
