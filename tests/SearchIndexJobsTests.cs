using System.Linq;
using com.pelvevel.biz.host;
using DM2WebDB;
using Xunit;
using Xunit.Abstractions;

namespace BackEnd.Tests
{
    /// <summary>The index write side and index maintenance jobs (S13 to S24 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class SearchIndexJobsTests
    {
        private readonly ITestOutputHelper output;
        public SearchIndexJobsTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Probe()
        {
            WebDbStore.Insert("subclient", "id", "1601", "clientId", "4", "name", "idx1601", "appTypeId", "29", "cloudId", "16", "indexingClientType", "21");
            WebDbStore.Insert("indexServer", "cloudId", "16", "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver", "url", Program.IndexServer.BaseUrl + "/fs1601", "version", "11.36", "port", Program.IndexServer.Port.ToString(), "engineType", "1", "role", "FSRole");
            string resp = TestHost.Post("/SearchImpl/InsertNewItems",
                "<CVCentralIndexItemReq><appId><subclientId>1601</subclientId></appId><indexItems>"
                + "<CVCentralIndexItem><guid>g-ins-1</guid><name>a.txt</name><itemPath>/data/a.txt</itemPath><customProperties><nameValues><NameValueMap><name>FileName</name><value>a.txt</value></NameValueMap></nameValues></customProperties></CVCentralIndexItem>"
                + "</indexItems></CVCentralIndexItemReq>");
            output.WriteLine(resp);
            var f = typeof(IndexStandInProbe);
            output.WriteLine(TestSettings.Folder); output.WriteLine(string.Join("\n", Program.IndexServer.GetCore("fs1601", true).Snapshot().Select(d => d.ToString())));
        }
    }
    class IndexStandInProbe {}
}
