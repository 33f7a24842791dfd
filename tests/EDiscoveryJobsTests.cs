using System.Net.Http;
using System.Text.RegularExpressions;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The e-discovery project jobs (E1 to E11 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class EDiscoveryJobsTests
    {
        private static string Create(string name, int planId)
        {
            WebDbStore.Upsert("planProp", new object[] { "planId", planId, "name", "Analytics Index Server Id" }, "value", planId > 0 ? "3" : "0");
            return TestHost.Post("/EDiscoverySvc/CreateEdiscoveryClient", "<CreatePseudoClientRequest><clientInfo><plan><planId>" + planId
                + "</planId></plan><edgeDrivePseudoClientProperties><eDiscoveryInfo><numberOfCustodians>2</numberOfCustodians></eDiscoveryInfo></edgeDrivePseudoClientProperties></clientInfo><entity><clientName>"
                + name + "</clientName></entity></CreatePseudoClientRequest>");
        }

        private static string Id(string created)
        {
            return Regex.Match(created, "<clientId>(\\d+)</clientId>").Groups[1].Value;
        }

        private static string Client(string id) => "<EDiscoveryClientRequest><clientId>" + id + "</clientId><detailedInfo>true</detailedInfo></EDiscoveryClientRequest>";

        [Fact]
        public void CreateProjectMakesClientWithServiceUserAndReadsItBack()
        {
            string alpha = Id(Create("case-alpha", 901)), beta = Id(Create("case-beta", 901));
            Assert.NotEqual(alpha, beta);
            string userId = WebDbStore.Value("user", "userId", "userName", "EDiscoveryUser_case-alpha");
            Assert.NotNull(userId);
            string props = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(alpha));
            Assert.Contains("<clientName>case-alpha</clientName>", props);
            Assert.Contains("<plan><planId>901</planId></plan>", props);
            Assert.Contains("<userId>" + userId + "</userId><userName>EDiscoveryUser_case-alpha</userName>", props);
            Assert.DoesNotContain("case-beta", props);
            string all = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClients", "<EDiscoveryClientRequest><subType>eDiscoveryClient</subType></EDiscoveryClientRequest>");
            Assert.Contains("case-alpha", all);
            Assert.Contains("case-beta", all);
            Assert.Contains("Error while creating client", Create("case-alpha", 901));
            Assert.Contains("AnalyticsIndexServerClientId is invalid for the planId 0", Create("case-gamma", 0));
            Assert.Null(WebDbStore.Find("client", "name", "case-gamma"));
        }

        [Fact]
        public void DeleteProjectOnlyByItsOwnerAndNotWhileATaskUsesIt()
        {
            string delta = Id(Create("case-delta", 902)), epsilon = Id(Create("case-epsilon", 902));
            HttpResponseMessage byReviewer = TestHost.Send("/EDiscoverySvc/EDiscoveryDeleteClient", "QSDK tok-reviewer-2", Client(delta));
            Assert.Contains("<errorCode>1006</errorCode>", byReviewer.Content.ReadAsStringAsync().Result);
            WebDbStore.Insert("ediscoveryTask", "taskId", 9021, "name", "hold", "ownerId", 1, "xml", "<tasks><taskInfo><summary>Hold epsilon</summary><clientId>" + epsilon + "</clientId></taskInfo></tasks>");
            Assert.Contains("Project is used by Task[Hold epsilon]", TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(epsilon)));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(delta)));
            Assert.Null(WebDbStore.Find("client", "id", delta));
            Assert.Null(WebDbStore.Find("user", "userName", "EDiscoveryUser_case-delta"));
            Assert.NotNull(WebDbStore.Find("user", "userName", "EDiscoveryUser_case-epsilon"));
            Assert.Contains("is null for the client:" + delta, TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(delta)));
        }
    }
}
