using Xunit;
using DM2WebDB;
using Xunit.Abstractions;
namespace BackEnd.Tests
{
    [Collection("host")]
    public class SearchIndexProbe
    {
        private readonly ITestOutputHelper o;
        public SearchIndexProbe(ITestOutputHelper o) { this.o = o; }
        void P(string path, string xml) { o.WriteLine(path + " => " + TestHost.Send(path, TestHost.Admin, xml).Content.ReadAsStringAsync().Result); }
        [Fact]
        public void Probe()
        {
            WebDbStore.Insert("subclient", "id", "1401", "clientId", "4", "name", "idx1401", "appTypeId", "29", "cloudId", "1401", "indexingClientType", "21", "ownerGuids", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            WebDbStore.Insert("indexServer", "cloudId", "1401", "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver1401",
                "url", com.pelvevel.biz.host.Program.IndexServer.BaseUrl + "/core1401", "version", "11.36", "port", com.pelvevel.biz.host.Program.IndexServer.Port.ToString(), "engineType", "1", "role", "FSRole");
            var core = com.pelvevel.biz.host.Program.IndexServer.GetCore("core1401", true);
            core.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "x1", ["CONTENTID"] = "p-1", ["APPID"] = "1401", ["content"] = "The quarterly tax report", ["FILE_NAME"] = "tax.txt", ["thumbnailimage"] = System.Convert.ToBase64String(new byte[] { 1, 2, 3 }) });
            WebDbStore.Insert("subclient", "id", "2201", "clientId", "4", "name", "idx2201", "appTypeId", "137", "cloudId", "2201", "indexingClientType", "19", "ownerGuids", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            WebDbStore.Insert("indexServer", "cloudId", "2201", "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver2201",
                "url", com.pelvevel.biz.host.Program.IndexServer.BaseUrl + "/core2201", "version", "11.36", "port", com.pelvevel.biz.host.Program.IndexServer.Port.ToString(), "engineType", "1", "role", "ExchangeRole");
            WebDbStore.Insert("association", "entityType", "7", "userId", "1", "entityId", "2201", "permissions", "0;13");
            var c2 = com.pelvevel.biz.host.Program.IndexServer.GetCore("core2201", true);
            c2.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "d1", ["CONTENTID"] = "d-1", ["APPID"] = "2201", ["FileName"] = "old.txt", ["DATA_TYPE"] = "1"});
            c2.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "d2", ["CONTENTID"] = "d-2", ["APPID"] = "2201", ["FileName"] = "new.txt", ["DATA_TYPE"] = "5"});
            foreach (var m in new[]{"COMPLIANCE","ADMIN","WebConsole"}) P("/IndexOperationDeleteImpl/PerformIndexOperation", "<CVIndexOperationReq><opType>DELETE</opType><searchReq><mode>" + m + "</mode><advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>2201</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp></searchReq></CVIndexOperationReq>");
            c2.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "d9", ["CONTENTID"] = "p-9", ["APPID"] = "2201", ["DATA_TYPE"] = "1", ["content"] = "the tax memo", ["FILE_NAME"] = "memo.txt" });
            foreach (var m in new[]{"1","2","9"}) P("/ViewSourceWrapper/GetDocPreview", "<SearchIndexPreviewRequest><mode>" + m + "</mode><docid>p-9</docid><keyword>tax</keyword></SearchIndexPreviewRequest>");
            o.WriteLine(TestSettings.Folder);
            P("/ViewSourceWrapper/GetDocPreview", "<SearchIndexPreviewRequest><mode>2</mode><docid>p-1</docid><cloudId>1401</cloudId><keyword>tax</keyword></SearchIndexPreviewRequest>");
            P("/ViewSourceWrapper/GetThumbnail", "<SearchIndexPreviewRequest><mode>0</mode><docid>p-1</docid><cloudId>1401</cloudId></SearchIndexPreviewRequest>");
            P("/SearchImpl/GetIndexOperationStatus", "<SearchIndexTokenRequest><token>nope</token></SearchIndexTokenRequest>");
            P("/SearchImpl/StartSpaceReclamation", "<StartSpaceReclamationReq><appType>137</appType><subclientId>11</subclientId><indexServerClientId>3</indexServerClientId></StartSpaceReclamationReq>");
            P("/SearchImpl/processExchangeIdxStatsReq", "<ExchangeIdxStatsReq><clientId>3</clientId><scInfo><SubClientEntity><subclientId>11</subclientId></SubClientEntity></scInfo></ExchangeIdxStatsReq>");
            P("/SearchImpl/populateIdxStatsReq", "<PopulateIdxStatsReq><appType>1004</appType><isappTypeSet>true</isappTypeSet></PopulateIdxStatsReq>");
            P("/SearchImpl/ProcessExchangeIdxReparation", "<ExchangeIdxReparationReq><reparationType>1</reparationType><scInfo><ExchSubclientInfo><subclientId>11</subclientId></ExchSubclientInfo></scInfo></ExchangeIdxReparationReq>");
            P("/SearchImpl/PerformImportIndexOperation", "<CVImportIndexReq><destinationAppId>11</destinationAppId><destinationClientId>4</destinationClientId></CVImportIndexReq>");
            P("/IndexOperationDeleteImpl/PerformIndexOperation", "<CVIndexOperationReq><searchReq><mode>2</mode></searchReq></CVIndexOperationReq>");
            P("/SearchImpl/BeginAsyncTask", "<AsyncTaskReq><taskType>SEARCH_AND_UPDATE_FOR_USER</taskType></AsyncTaskReq>");
            P("/SearchImpl/ProcessCIPreviewRetention", "<CVCentralIndexItemReq><appId><subclientId>11</subclientId></appId></CVCentralIndexItemReq>");
            P("/SearchImpl/DropSubclientItemsFromIndex", "<SubClientIdxServerInfo><appId><subclientId>99</subclientId></appId></SubClientIdxServerInfo>");
            P("/SearchImpl/ProcessExchangeIdxRetentionRules", "<CVExchangeIndexItemReq><appId><subclientId>11</subclientId></appId></CVExchangeIndexItemReq>");
        }
    }
}
