// Stand-in for the native recall interface's service lookup (Pelvevel.Messaging.RecallService): every recall URL is served by the media-agent stand-in.
namespace Pelvevel.Messaging.RecallService
{
    public static class RecallServiceManager
    {
        public static IRecallService GetService(string url)
        {
            return string.IsNullOrEmpty(url) ? null : new MediaAgentRecallService();
        }
    }
}
