// Stand-in for the native recall interface's service (Pelvevel.Messaging.RecallService): recalls an archived item named by a recall URL.
namespace Pelvevel.Messaging.RecallService
{
    public interface IRecallService
    {
        RecallParameter ParseParameter(string url);

        IRetrieveResult Retrieve(string url, string destinationPath, string userGuid);

        IRestoreResult Restore(string url);
    }
}
