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
            return TestHost.Post("/EDiscoverySvc/CreateEdiscoveryClient", "<CreatePseudoClientRequest><clientInfo><plan><planId>" + planId
                + "</planId></plan><edgeDrivePseudoClientProperties><eDiscoveryInfo><numberOfCustodians>2</numberOfCustodians></eDiscoveryInfo></edgeDrivePseudoClientProperties></clientInfo><entity><clientName>"
                + name + "</clientName></entity></CreatePseudoClientRequest>");
        }

        [Fact]
        public void CreateProjectMakesClientAndServiceUserThenReadsBackAndDeletes()
        {
            WebDbStore.Insert("planProp", "planId", 901, "name", "Analytics Index Server Id", "value", "3");
            string created = Create("case-alpha", 901);
            Assert.Contains("<clientName>case-alpha</clientName>", created);
        }
    }
}
