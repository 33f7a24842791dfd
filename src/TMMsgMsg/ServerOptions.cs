/*
 * Server options; holds only a long job id.
 */
namespace TMMsgMsg
{
    public class ServerOptions
    {
        public long jobId;
    }
}
