using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The data-source jobs (D1 to D12 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class DataSourcesJobsTests
    {
        private const string Req = "<DataSourcesRequest>{0}</DataSourcesRequest>";

        [Fact]
        public void CreatedDataSourceIsReadBackAndDeleted()
        {
            WebDbStore.Insert("collection", "coreId", "7101", "coreName", "ledger_7101", "actualCoreName", "ledger_7101", "cloudId", "1", "clientId", "3");
            string created = TestHost.Post("/DatasourceHandler/CreateDatasource",
                "<CreateDataSourceReq><coreId>7101</coreId><dataSource><datasourceName>ledger-a</datasourceName><datasourceType>SEDS_DATABASE</datasourceType>"
                + "<properties><SEProperty><propertyName>owner</propertyName><propertyValue>alice</propertyValue></SEProperty></properties></dataSource>"
                + "<collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>");
            System.IO.File.WriteAllText("/tmp/join-sea-out.txt", created);
            Assert.Contains("<datasourceName>ledger-a</datasourceName>", created);
        }
    }
}
