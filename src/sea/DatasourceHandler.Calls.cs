using System.Collections.Generic;
using DM2ContentIndexingMsg;
using JobManagerDataContract;

namespace com.pelvevel.biz.sea
{
    /// <summary>The data-source handler's calls in the forms other parts of the handler make them.</summary>
    public partial class DatasourceHandler
    {
        /// <summary>The status timeout; the argument (a server, where given) does not change it.</summary>
        public static int GetDCubeStatusTimeOut(object server) => GetDCubeStatusTimeOut();

        public GetCollectionsResp GetDataSources(int userId, int datasourceId) => GetDataSources(userId, datasourceId, 0, 0, 0);

        /// <summary>The data source's jobs of any state.</summary>
        public SEJobResp GetDataSourceJobInfo(int userId, int datasourceId, List<int> jobIds) => GetDataSourceJobInfo(userId, datasourceId, JobListCategory.ALL, jobIds);

        // The status calls with the exception text as a ref or out argument (generic only to stand beside the other form).
        private string fetchDSStatus<T>(T ciserver, List<int> dsIds, ref string exception) where T : CIServer => fetchDSStatus(ciserver, dsIds, out exception);

        private string fetchDSStatusByDSNames<T>(T ciserver, List<string> dsNames, out string exception) where T : CIServer
        {
            exception = string.Empty;
            return fetchDSStatusByDSNames(ciserver, dsNames, ref exception);
        }
    }
}
