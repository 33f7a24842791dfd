/*
 * Administrator download-centre criteria: both security builders return empty strings, so the
 * visibility and early-preview criteria carry no user-specific clauses. The status filter only
 * includes or excludes deleted packages.
 */
using System.Collections.Generic;
using AppMsg;
using DM2WebLib;
using Pelvevel;
using Pelvevel.Utils;
using datasearch.common;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
namespace com.pelvevel.biz.search
{
   internal  class SolrDCAdminSearchCriteria : SolrDCBaseSearchCriteria
    {
       protected override string BuildDownloadCentreVisibilityCriteria()
       {
           return string.Empty;
       }

       protected override string BuildDownloadCentreEarlyPreviewCriteria()
       {
           return string.Empty;
       }

       protected override void BuildPackageStatusCriteria()
       {
           string query = string.Empty;
           List<string> status = new List<string>();
           QueryOperator op2 = QueryOperator.NOT;
           // When SHOW_DELETED_PKGS_ONLY is set, the filter selects PKG_STATUS equal to DELETED.
           // Otherwise deleted packages are excluded with NOT.
           if (showDeletedPackagesOnly) { op2 = QueryOperator.OR; }
           query = QueryLayer.BuildQuery("PKG_STATUS", ((int)AppConstants.PackageStatus.DELETED).ToString(), op2);
           // The substring yields "pa", so the filter is tagged {!tag=pa} in Solr local-parameter
           // syntax, and packagestatus is then listed for highlighting.
           query = string.Format("{{!tag={0}}}{1}", "packagestatus".Substring(0, 2), query);
           QueryLayer.BuildQueryFilter(query);

           // This extended parameters contains list of fields/fieldvalues pairs which need to be highlighted in the final result
           List<string> pkgstatusField = new List<string>();
           pkgstatusField.Add("packagestatus");
           QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.HIGHLIGHT_FIELDS.ToString()] = pkgstatusField;
       }
    }
}
