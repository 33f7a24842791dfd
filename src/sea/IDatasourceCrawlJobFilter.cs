/*
 * Crawl job filter contract that supplies a job filter, a data source client id and launch job
 * parameters.
 */
namespace com.pelvevel.biz.sea
{
    using JobManagerDataContract;
    using TMMsgMsg;
    public interface IDatasourceCrawlJobFilter
    {
        JobFilter GetJobFilter();
        int GetDatasourceClientId();
        TaskInfo GetLaunchJobParamsDetail();
    }
}
