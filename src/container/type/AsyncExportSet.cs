using CommonDataContract;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;

namespace com.pelvevel.biz.container.type
{
    /// <summary>
    /// AsyncExportSet class will have the methods specific to exporting search results
    /// </summary>
    public class AsyncExportSet : DownLoadSet
    {
        /// <summary>
        /// The generic initializer
        /// </summary>
        public AsyncExportSet()
        {
            // The export-specific data access object replaces the base download one. The base
            // class paging and item conversion then read export results through it.
            dwnld = new dmDownloadSearchResultsExport();
        }


        /// <summary>
        /// Gets Items from downloadset. Calls the GetItems of base class
        /// </summary>
        /// <param name="pagingContainerReq"></param>
        /// <returns></returns>
        public override GetContainerItemResp GetItems(GetContainerItemReq pagingContainerReq)
        {
            return base.GetItems(pagingContainerReq); ;
        }

        /// <summary>
        /// The GetDownLoads Method is implented by every child to get it's downloads items 
        /// based on filters and paging parameters, the implementations of this method are
        /// mode specific
        /// </summary>
        /// <param name="downLoadSetID"></param>
        /// <param name="startPageNumber"></param>
        /// <param name="itemsOnPage"></param>
        /// <param name="numPages"></param>
        /// <param name="orderByClause"></param>
        /// <returns></returns>
        protected override GDownLoadItems GetDownLoads(string downLoadSetID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause,
            System.Collections.Generic.List<string> downloadNamesFilter = null, bool exactMatch = false)
        {
            // No filtering conditions for export results.
            DataTable downloadsTable = this.dwnld.SelectDownLoadSetItems(downLoadSetID, startPageNumber, itemsOnPage, numPages, orderByClause, null, false);
            
            return base.GetDownloadItemsFromDataTable(downloadsTable);
        }

        /// <summary>
        /// Gets the Container Guid corresponding to the default export container
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public string GetContainerGuid(string userGuid)
        {
            string reviewSetName = string.Empty;
            string reviewSetDescription = string.Empty;
            string guid = string.Empty;

             // The default container name for the ExportSearchResult type is looked up first. The
             // GUID is then found by that name, the type id and the user, so one export container
             // is shared per user.
             container.factory.ContainerFactory.GetDefaultContainerNameDesc(DM2EntityType.ExportSearchResult,out reviewSetName, out reviewSetDescription);
            dmContainer dmCont = new dmContainer();
            guid = dmCont.getContainerGuid(reviewSetName, (int)DM2EntityType.ExportSearchResult, userGuid);
            return guid;

        }


    }
}
