using System.Linq;
using System.ComponentModel;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Identifies search outreach sources
    /// </summary>
    public enum SearchSourceType
    {
        /// <summary>
        /// The source type is not validated
        /// </summary>
        Unknown,
        /// <summary>
        /// The search request originated from compliance search
        /// </summary>
        ComplianceSearch,
        /// <summary>
        /// The search request originated from end user (Mailbox or Onedrive)
        /// </summary>
        EndUser,
        /// <summary>
        /// The search request originated from Edge
        /// </summary>
        Edge,
        /// <summary>
        /// The search request originated from case manager
        /// </summary>
        CaseManager,
        /// <summary>
        /// The search request originate from Download Center
        /// </summary>
        DownloadCenter,
        /// <summary>
        /// The search request originate from Download Center Admin
        /// </summary>
        DownloadCenterAdmin,
        /// <summary>
        /// The members from here on carry no explicit values, so their numbers follow declaration
        /// order; inserting or reordering members shifts every later value and any stored or
        /// transmitted numbers.
        /// </summary>
        ReviewSet,
        WebConsole,
        /// <summary>
        /// Description attributes give display text for the datacube handlers only; members without
        /// one have no such text.
        /// </summary>
        [Description("Datacube Search")]
        DatacubeHandler,
        [Description("Datacube Federated Search")]
        DatacubeFederatedHandler,
        [Description("Dynamic datacube federated Search")]
        DatacubeDynamicFederatedHandler,
        [Description("Report search")]
        DatacubeReportSearch
    }
}
