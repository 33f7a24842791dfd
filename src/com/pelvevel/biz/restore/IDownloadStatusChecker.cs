/*
 * An empty interface that declares no members for implementers to provide.
 */
namespace com.pelvevel.biz.restore
{
    public interface IDownloadStatusChecker
    {
    }
}
