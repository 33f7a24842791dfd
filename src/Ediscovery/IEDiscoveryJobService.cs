/*
 * Defines a contract that starts or stops a crawl as chosen by StartCrawlOption, plus a delegate
 * for file-deletion events.
 */
namespace com.pelvevel.biz.Ediscovery
{
    interface IEDiscoveryJobService
    {
        AppMsg.GenericResp PerformCrawlOperation(StartCrawlOption crawlOperationType);
    }
    public enum StartCrawlOption
    {
        START,
        STOP,
        INCREMENTAL_START,
        FULL_START
    }
    public delegate void DeleteOneDriveFilesEventHandler(object sender, DeleteOneDriveFilesEventArgs args);
}
