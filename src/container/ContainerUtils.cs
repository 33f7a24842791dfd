/*
 * Provides static helpers shared by the container types: fetching containers, tag sets and tags
 * through ContainerManagement, formatting their GUIDs into delimited strings, turning filter
 * conditions into SQL condition text, and filling dmResultSet.GetItems and paged item requests.
 * The fetch helpers build their own request when the caller passes null, using
 * BuildContainerRequest or BuildContainerOperationRequest. They flatten the response into an
 * ArrayList, and failures show up only as log entries and an empty list. GetContainers also
 * records each returned container's GUID and full name in the map kept by ContainerNameUtil. The
 * result-row helpers shape grouping tables and mailbox owner names for display.
 */
using System.Collections;
using DM2ContentIndexingDataContract;
using CommonDataContract;
using DM2WebDB;
using cvWebUtils;
using DM2WebLib;
using DM2WebLib.Exceptions;
using DM2WebLib.Exceptions.BizExceptions;
using DM2WebLib.Utils;
using ICSharpCode.SharpZipLib.Tar;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.container.factory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using Pelvevel.Utils;
using com.pelvevel.biz.download.enums;
using GResultItem = DM2ContentIndexingMsg.GResultItem;

namespace com.pelvevel.biz.container
{
    public class ContainerUtils
    {
        #region Methods Common to Container Types


        /// <summary>
        /// Quotes each container GUID in single quotes and separates them with commas, with no
        /// trailing comma. For example, GUIDs A and B give 'A','B', and an empty list gives an
        /// empty string.
        /// </summary>
        public static string getContainerIds(List<Container> listContainer)
        {
            

            string containerids = string.Empty;
            try
            {
                for (int i = 0; i < listContainer.Count; i++)
                {
                    Container container = listContainer[i];
                    // Only the final element is written without a comma, so the list never ends in
                    // a separator.
                    if (i == listContainer.Count - 1)
                    {
                        // Last container.
                        containerids += "'" + container.containerGuid + "'";
                    }
                    else
                    {
                        containerids += "'" + container.containerGuid + "',";
                    }
                }
            }
            catch (Exception ex)
            {
                // A null list throws on Count and lands here; the error is only logged, and the
                // method returns whatever was built so far, an empty string in that case.
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:getContainerIds", 1, "Error while creating container id lists:{0}", ex.Message);
            }

            return containerids;
        }
        /// <summary>
        /// Converts dm2 contract object to gui contract object when return typeof GenericResp is used
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static DM2ContentIndexingDataContract.GenericResp ConvertCVGuiToDM2CIGenericResp(CVGuiDataContract.GenericResp request)
        {

            DM2ContentIndexingDataContract.GenericResp response = new DM2ContentIndexingDataContract.GenericResp();

            // A null request yields a bare response with no message name and no error entries.
            if (request != null)
            {
                response.messageName = "DM2PerformContainerOperation";
                // When the request is not null, exactly one error entry is added, carrying the
                // request's message and code, even if the code means no error.
                DM2ContentIndexingDataContract.Error error = new DM2ContentIndexingDataContract.Error();
                error.errLogMessage = request.errorMessage;
                    error.errorCode = request.errorCode;
                response.errList.Add(error);

            }

            return response;
        }

        /// <summary>
        /// Handles the request for getting tags
        /// </summary>
        /// <param name="containerOperationReq"></param>
        /// <param name="userGuid"></param>
        /// <param name="tagSet"></param>
        /// <returns>List of Tags</returns>
        public static System.Collections.ArrayList GetTags(ContainerOperationReq containerOperationReq, string userGuid, Container tagSet)
        {

            string methodName = "ContainerUtils:GetTags";
            System.Collections.ArrayList tags = new System.Collections.ArrayList();

            // With no request supplied, a Get request for the Tag entity type from the UI site is
            // built. A supplied request is used as given, but its container and user GUID are
            // overwritten below, which changes the caller's object.
            if (containerOperationReq == null)
            {
                containerOperationReq = BuildContainerOperationRequest(DM2EntityType.Tag);
            }

            // Create the request.
            GetContainerItemReq request = new GetContainerItemReq();
            request.containerOpReq = containerOperationReq;
            request.containerOpReq.container = tagSet;
            request.containerOpReq.userGuid = userGuid;

            ContainerManagement containerMgmt = new ContainerManagement();
            GetContainerItemResp response = containerMgmt.GetItems(request);
            // A call counts as successful only when a response arrived and its error list is null
            // or empty. Any error entry sends control to the logging branch, and no tags are
            // returned.
            if (response != null && (response.errList == null || response.errList.Count == 0))
            {
                    if (response.tagSetsAndItems != null && response.tagSetsAndItems.Count > 0)
                    {

                        // Add all the tags for a tagset.
                        foreach (ContainerTags container in response.tagSetsAndItems)
                        {

                            // Tags from every tag set in the response are flattened into one list,
                            // and empty tag sets and null tags are skipped. For example, sets
                            // holding [t1, null] and [t2] give [t1, t2].
                            if (container != null && container.tags != null && container.tags.Count > 0)
                            {

                                // Get all tags for this tagset.
                                foreach (Tag tag in container.tags)
                                {
                                 
                                        if (tag != null)
                                        {
                                            tags.Add(tag);
                                        }
                                

                                }
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "No Tags were retrieved for the user :{0} ", request.containerOpReq.userGuid);
                    }

            }
            else
            {
                // On failure, each error's code and message are logged separately, and the method
                // still returns an empty list rather than null.
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Response received :{0} ", response);

                if (response != null && response.errList != null)
                {
                    foreach (DM2ContentIndexingDataContract.Error err in response.errList)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Err Code :{0} ", err.errorCode);
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Err Message :{0} ", err.errLogMessage);

                    }


                }


            }



            // The result is never null; callers only need to check Count.
            return tags;
        }


        /// <summary>
        /// Builds the default Get request, marked as coming from the UI, for the given entity type;
        /// GetTags uses it when no request is passed in.
        /// </summary>
        private static ContainerOperationReq BuildContainerOperationRequest(DM2EntityType entityType)
        {
            // Create the request.
            ContainerOperationReq containerOperationReq = new ContainerOperationReq
            {
                fromSite = SiteMode.UI,
                entityType = entityType,
                operationType = OperationType.Get

            };

            return containerOperationReq;
        }



        /// <summary>
        /// Collects distinct, non-empty container GUIDs in first-seen order and joins them with the
        /// delimiter. A null or empty delimiter falls back to Constants.SEMICOLON_SEPARATOR, and a
        /// null or empty list returns an empty string.
        /// </summary>
        public static string getDelimitedSeparatedContainers(ArrayList listofReviewSets, string delimiter)
        {
            string methodName = "ContainerUtils:getDelimitedSeparatedContainers";
            if (string.IsNullOrEmpty(delimiter))
            {
                delimiter = Constants.SEMICOLON_SEPARATOR;
            }

            List<string> containerGuids = null;
            if (listofReviewSets != null && listofReviewSets.Count > 0)
            {
                containerGuids = new List<string>();
                // Get all container GUIDs.
                for (int index = 0; index < listofReviewSets.Count; ++index)
                {
                    Container container = listofReviewSets[index] as Container;
                    // Skips GUIDs that are empty or already collected. For example, GUIDs A, "",
                    // A, B become A and B before joining.
                    if (!string.IsNullOrEmpty(container.containerGuid) && !containerGuids.Contains(container.containerGuid))
                    {
                        containerGuids.Add(container.containerGuid);
                    }
                }

                string containerGuuidList = containerGuids.GetStringFromList(delimiter);
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "The List of Containers :[{0}]", containerGuuidList);

                return containerGuuidList;
            }
            else
            {
                // The empty-input path is logged at level 1, while the normal path is logged at
                // level 5.
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "The List of Containers are empty :[{0}]", string.Empty);
                return string.Empty;
            }
        }


        /// <summary>
        /// Works like getDelimitedSeparatedContainers, but on each Tag's id, and always joins with
        /// Constants.SEMICOLON_SEPARATOR despite the method name; duplicate and empty ids are
        /// dropped.
        /// </summary>
        public static string getCommaSeparatedTagGUIDs(ArrayList listOfTags)
        {
            string methodName = "ContainerUtils:getCommaSeparatedTagGUIDs";
            if (listOfTags != null && listOfTags.Count > 0)
            {
                List<string> tagGuids = new List<string>();
                // Get all Tag GUIDs.
                for (int index = 0; index < listOfTags.Count; ++index)
                {
                    Tag tag = listOfTags[index] as Tag;
                    if (!string.IsNullOrEmpty(tag.id) && !tagGuids.Contains(tag.id))
                    {
                        tagGuids.Add(tag.id);
                    }
                }

                string tagGuuidList = tagGuids.GetStringFromList(Constants.SEMICOLON_SEPARATOR);
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "The List of Tags :[{0}]", tagGuuidList);

                return tagGuuidList;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "The List of Tags are empty :[{0}]", string.Empty);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the container if request is null and constructs its own request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="entity"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetContainers(GetContainersReq request, DM2EntityType entity, string userGuid)
        {

            string methodName = "ContainerUtils:GetContainers";
            System.Collections.ArrayList containers = new System.Collections.ArrayList();

            // The entity type and user GUID are used only when no request is supplied; otherwise
            // userGuid appears only in the log message.
            if (request == null)
            {
                request = BuildContainerRequest(entity, userGuid);
            }

            ContainerManagement container = new ContainerManagement();
            GetContainersResp response = container.getContainers(request);

            if (response != null)
            {
                if (response.containers != null && response.containers.Count > 0)
                {

                    // Build the containers map
                    foreach (Container item in response.containers)
                    {
                        // Each fetched container's GUID and full name are registered in
                        // ContainerNameUtil's map before the container is added to the result.
                        ContainerNameUtil.addItemToMap(item.containerGuid, item.containerFullName);
                        containers.Add(item);
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "No Containers were retrieved for the user :{0} ", userGuid);
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Response received. Number of Containers :{0} ", 0);
            }

            return containers;
        }


        /// <summary>
        /// Gets the container by its container ID
        /// </summary>
        /// <param name="containerGuid"></param>
        /// <param name="userGuid">User GUID for whom to fetch the containers</param>
        /// <returns></returns>
        public static Container GetContainerForUser(string containerGuid, string userGuid)
        {
            // Fetches every ReviewSet container visible to the user, inactive ones included, and
            // scans them for the requested GUID.
            GetContainersReq request = ContainerUtils.BuildContainerRequest(DM2EntityType.ReviewSet, userGuid);
            ContainerManagement containerMgmt = new ContainerManagement();
            GetContainersResp response = containerMgmt.getContainers(request);

            if (response != null && response.containers != null)
            {
                foreach (Container container in response.containers)
                {
                    // The GUID comparison ignores case, and the first match wins.
                    if (string.Equals(container.containerGuid, containerGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return container;
                    }
                }
            }

            // Returns null when the fetch fails or no container has the GUID, so callers must
            // check for null.
            return null;
        }

        /// <summary>
        /// Builds the container request.
        /// </summary>
        /// <param name="UserGUID">The user GUID.</param>
        /// <returns></returns>
        internal static GetContainersReq BuildContainerRequest(DM2ContentIndexingDataContract.DM2EntityType entityType, string UserGUID)
        {
            GetContainersReq getContainersReq = new GetContainersReq();
            
            getContainersReq.entityType = entityType;
            getContainersReq.userGuid = UserGUID;
            // Every request built here asks for inactive entities too, so results from
            // GetContainers, GetTagSet and GetContainerForUser can include inactive containers.
            getContainersReq.getContainerOptions = DM2GetEntityOptions.IncludeInactiveEntities;
            return getContainersReq;
        }

        /// <summary>
        /// Gets the tagset.
        /// </summary>
        /// <param name="req">The req.</param>
        /// <param name="userGUID">The user GUID.</param>
        /// <returns></returns>
        internal static ArrayList GetTagSet(GetContainersReq req, string userGUID)
        {
            string methodName = "ContainerUtils:GetTagSet";
            System.Collections.ArrayList tagSets = new System.Collections.ArrayList();

            // Same flow as GetContainers but for the Tag entity type by default, and without
            // registering names in ContainerNameUtil.
            if (req == null)
            {
                req = BuildContainerRequest(DM2EntityType.Tag, userGUID);
            }

            ContainerManagement container = new ContainerManagement();
            GetContainersResp response = container.getContainers(req);

            if (response != null)
            {
                if (response.containers != null && response.containers.Count > 0)
                {
                    // Build the containers map
                    foreach (Container item in response.containers)
                    {
                        // Containers are copied as-is into the returned list; a null response or
                        // an empty container list leaves it empty.
                        tagSets.Add(item);
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "No Containers were retrieved for the user :{0} ", userGUID);
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Response received. Number of ReviewSets :{0} ", 0);
            }

            return tagSets;
        }


        /// <summary>
        /// Create conditions on the given list of filter condition objects.
        /// Filter condition object contains column & values list as inputs
        /// to create the condition.
        /// </summary>
        /// <param name="filterConditions"> Instance of filter condition objects</param>
        /// <param name="enumType"> enumeration Type to validate against</param>
        /// <returns> Condition string</returns>
        public static string CreateConditionClause(List<FilterCondition> filterConditions, Type enumType)
        {

            // Builds one condition string per usable filter and joins them with AND; it returns an
            // empty string when nothing qualifies.
            string conditionString = string.Empty;

            bool hasConditionText = false;

            StringBuilder dateTimeConditionBuilder = null;

            List<string> conditionList = new List<string>();
            if (filterConditions != null && filterConditions.Count > 0)
            {
                foreach (FilterCondition filterCondition in filterConditions)
                {
                    // Reset for each filter so that a date condition from an earlier filter cannot
                    // mark a later one as having text.
                    hasConditionText = false;
                    // A filter is used only when enumType is given, its column name is a defined
                    // name in that enum, and it has at least one value; any other filter is
                    // silently skipped.
                    if (enumType != null && filterCondition.columnName != null && Enum.IsDefined(enumType, filterCondition.columnName)
                            && filterCondition.values != null && filterCondition.values.Count > 0)
                    {
                        StringBuilder conditionBuilder = new StringBuilder();
                        // A loose match uses only the first value, doubles its single quotes, and
                        // wraps it in wildcards. For example, column X with value ab'c gives: X
                        // LIKE N'%ab''c%'.
                        if (filterCondition.ignorePrecise)
                        {
                            conditionBuilder.Append(string.Format(" {0} ", filterCondition.columnName));
                            conditionBuilder.Append(" LIKE N'%");

                            conditionBuilder.Append(filterCondition.values[0].Replace("'", "''"));

                            conditionBuilder.Append("%'");
                        }
                        else
                        {
                            // Check if the filter condition is on Tag column as it is date time column
                            // and need to eval the date in where condition.
                            if (filterCondition.columnName.Equals(dmResultSet.Columns.Tag.ToString()))
                            {
                                // The Tag column carries Unix times that are compared against
                                // DMContainerItem.CreateTime rather than against the column
                                // itself.
                                dateTimeConditionBuilder = new StringBuilder();

                                if (filterCondition.values.Count == 1)
                                {
                                    ulong dateTimeText = 0L;
                                    // A single value means items created after that time. This
                                    // branch runs only when ignorePrecise is false, so the
                                    // operator chosen below is always >.
                                    if (ulong.TryParse(filterCondition.values[0], out dateTimeText))
                                    {
                                        dateTimeConditionBuilder.AppendFormat("{0} {1} '{2}'",
                                            "DMContainerItem.CreateTime",
                                                (!filterCondition.ignorePrecise ? ">" : "<"),
                                                   DM2WebLib.Utilities.UnixTimeToDateTime(dateTimeText));
                                        hasConditionText = true;
                                    }
                                }
                                else if (filterCondition.values.Count > 1)
                                {
                                    ulong dateTimeTextFromInt = 0L;
                                    ulong dateTimeToInt = 0L;

                                    // Two or more values give an inclusive range from the first
                                    // value to the second, and any further values are ignored. If
                                    // either value fails to parse as ulong, no condition is
                                    // produced.
                                    if (ulong.TryParse(filterCondition.values[0], out dateTimeTextFromInt) && ulong.TryParse(filterCondition.values[1], out dateTimeToInt))
                                    {
                                        dateTimeConditionBuilder.AppendFormat("{0} >= '{1}' AND {0} <= '{2}'",
                                             "DMContainerItem.CreateTime",
                                                 DM2WebLib.Utilities.UnixTimeToDateTime(dateTimeTextFromInt),
                                                    DM2WebLib.Utilities.UnixTimeToDateTime(dateTimeToInt));

                                        hasConditionText = true;
                                    }
                                }

                                // When parsing failed, conditionBuilder stays empty and the length
                                // check below drops this filter.
                                if (hasConditionText)
                                {
                                    conditionBuilder.AppendFormat("( {0} )", dateTimeConditionBuilder.ToString());
                                }
                            }
                            else
                            {
                                conditionBuilder.Append(" ( ");

                                // Removes every N/A entry from the caller's own values list in
                                // place. Each removed entry adds a test for a null or empty
                                // column.
                                int removedCount = filterCondition.values.RemoveAll(item => item.Equals("N/A"));

                                if (removedCount > 0)
                                {
                                    conditionBuilder.Append(" LEN(ISNULL(");
                                    conditionBuilder.Append(filterCondition.columnName);
                                    conditionBuilder.Append(",''))= 0 ");
                                }

                                if (filterCondition.values.Count > 0)
                                {
                                    if (removedCount > 0)
                                    {
                                        conditionBuilder.Append(" OR ");
                                    }

                                    conditionBuilder.Append(string.Format(" {0} ", filterCondition.columnName));
                                    conditionBuilder.Append(" IN (");
                                    // Each remaining value has its single quotes doubled and is
                                    // written as a Unicode literal. For example, values [N/A, a'b]
                                    // on column X give ( LEN(ISNULL(X,''))= 0 OR X IN (N'a''b') ).
                                    string[] filteredValues = filterCondition.values.Where(item => !item.Equals("N/A"))
                                                            .Select(item => string.Format("N'{0}'", item.Replace("'", "''"))).ToArray();
                                    conditionBuilder.Append(string.Join(",", filteredValues));
                                    conditionBuilder.Append(")");
                                }
                                conditionBuilder.Append(" ) ");
                            }
                        }
                        // Empty builders come only from Tag filters whose values did not parse;
                        // they are left out so that no empty term is joined with AND.
                        if (conditionBuilder.Length > 0)
                        {
                            conditionList.Add(conditionBuilder.ToString());
                        }
                    }
                }
            }

            if (conditionList.Count > 0)
            {
                // For example, filters producing A and B give "A AND B".
                conditionString = string.Join(" AND ", conditionList.ToArray());
            }

            return conditionString;
        }

        /// <summary>
        /// Fills a GetItems object for one container and WHERE clause; paging and grouping fields
        /// are set only when their inputs are present.
        /// </summary>
        public static dmResultSet.GetItems CreateGetItemsObject(dmResultSet.GetItems.GetItemContext context, string containerGuid, string whereClause, PagingData pageData, AdvancedFilter filter)
        {
            dmResultSet.GetItems getItems = new dmResultSet.GetItems();
            getItems.context = context;
            getItems.containerId = containerGuid;
            getItems.whereCondition = whereClause;

            // Without a filter, both grouping and result items are ignored by default.
            getItems.ignoreGrouping = (filter != null) ? (filter.ignoreGroupingResults) : (true);
            getItems.ignoreResultItems = (filter != null) ? (filter.ignoreResultItems) : (true);

            if (pageData != null)
            {
                getItems.resultItems.orderByClause = pageData.orderByClause;
                getItems.resultItems.pageSize = pageData.pageSize;
                // The stored start index is the paging input plus one, so 0 becomes 1; the
                // grouping start index below is shifted the same way.
                getItems.resultItems.startIndex = pageData.startIndex + 1;
                getItems.resultItems.fetchEmails = pageData.fetchEmails;
                getItems.resultItems.fetchFiles = pageData.fetchFiles;
                // forRestore is set only when requestFired matches Constants.For_Restore_Flag,
                // ignoring case. A null or blank requestFired leaves it false.
                getItems.forRestore = !string.IsNullOrWhiteSpace(pageData.requestFired) && pageData.requestFired.Equals(Constants.For_Restore_Flag, StringComparison.InvariantCultureIgnoreCase);
            }

            // Group paging is copied only when the filter carries its own groupByPagingData; the
            // group-by column comes from the filter itself.
            if (filter != null && filter.groupByPagingData != null)
            {
                getItems.groupFilter.groupByClause = filter.groupByColumn;
                getItems.groupFilter.orderByClause = filter.groupByPagingData.orderByClause;
                getItems.groupFilter.pageSize = filter.groupByPagingData.pageSize;
                getItems.groupFilter.startIndex = filter.groupByPagingData.startIndex + 1;
                getItems.groupFilter.fetchEmails = filter.groupByPagingData.fetchEmails;
                getItems.groupFilter.fetchFiles = filter.groupByPagingData.fetchFiles;
            }

            return getItems;
        }

        public static GetContainerItemReq BuildGetContainerItemReq(PagingData pagingInput, Container container, DM2EntityType entityType)
        {
            // Build the pagedRequest to get container items
            GetContainerItemReq pagedItemsRequest = new GetContainerItemReq();
            // Builds a GetPaged request for the given entity type, with the caller's paging data
            // passed through unchanged.
            pagedItemsRequest.containerOpReq = new ContainerOperationReq();
            pagedItemsRequest.containerOpReq.entityType = entityType;
            pagedItemsRequest.containerOpReq.operationType = CommonDataContract.OperationType.GetPaged;
            pagedItemsRequest.pagingData = pagingInput;
            pagedItemsRequest.containerOpReq.container = container;
            // The user GUID is taken from the container's owner, so container and its ownerInfo
            // must not be null.
            pagedItemsRequest.containerOpReq.userGuid = container.ownerInfo.userGuid;

            return pagedItemsRequest;
        }

        /// <summary>
        /// Turns a grouping table's Col_1 value and Col_2 count into GroupItems, ordered by count
        /// from highest to lowest.
        /// </summary>
        public static List<GroupItem> ProcessGroupingTable(DataTable groupingTable)
        {
            // Count operation on grid
            List<GroupItem> groupedData = null;
            // Returns null, not an empty list, when the table is null or has no rows.
            if (groupingTable != null && groupingTable.Rows != null && groupingTable.Rows.Count > 0)
            {
                // Rows with a null or empty value are dropped, and a null count becomes 0. Because
                // OrderByDescending is stable, ties keep row order. For example, rows (a,3),
                // (null,5), (b,null), (c,7) give c:7, a:3, b:0.
                groupedData = groupingTable
                                    .Rows.Cast<DataRow>()
                                        .Select(row => new
                                        {
                                            row,
                                            value = row.Field<string>(dmResultSet.GetItems.GroupingTableColumn.Col_1.ToString()),
                                        })
                                     .Select(a => new
                                     {
                                         a,
                                         countVal = a.row.Field<int?>((dmResultSet.GetItems.GroupingTableColumn.Col_2).ToString()) ?? 0
                                     })
                                     .Where(a => !string.IsNullOrEmpty(a.a.value))
                                     .Select(a => new GroupItem
                                     {
                                         columnValue = a.a.value,
                                         count = a.countVal
                                     })
                                     .OrderByDescending(item => item.count)
                                     .ToList();
            }

            return groupedData;
        }

        /// <summary>
        /// Gets the name of mailbox which is either LINK URL or mailbox owner name using pelvevel framework.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static string getOwnerField(GResultItem item)
        {
            // Stays empty for a null item, or when an exception occurs before it is assigned.
            string mailboxOwnerName = string.Empty;
            string methodName = "ContainerUtils::getOwnerField";

            try
            {
                // The setting read here decides, inside OwnerFieldPopulation, how the owner is
                // derived from the sender, links and file path.
                bool requestPopulateOwnerAsMailBoxOwner = global::pelvevel.utils.WebUtilities.populateOwnerAsMailBoxOwner();
                string from = string.Empty;
                string links = string.Empty;
                string filePath = string.Empty;
                string mailBox = string.Empty;

                if (item != null)
                {
                    filePath = item.filePath;
                    if (item.appSpecific != null && item.appSpecific.eMail != null)
                    {
                        mailBox = item.appSpecific.eMail.mailBox;
                        links = item.appSpecific.eMail.links;
                        from = item.appSpecific.eMail.from;
                    }
                    // Sender, links and mailbox stay empty when the item has no email-specific
                    // data, so only the file path reaches the owner lookup.
                    mailboxOwnerName = Pelvevel.Utils.OwnerFieldPopulation.getOwnerField(from,
                        links, filePath, requestPopulateOwnerAsMailBoxOwner);

                    // When the owner lookup yields nothing, the email's mailbox name is used
                    // instead.
                    if (string.IsNullOrEmpty(mailboxOwnerName))
                    {
                        mailboxOwnerName = mailBox;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller receives whatever value
                // was set before the failure.
                GlobalInitializer.getLogger().logException(methodName, ex);
            }
            return mailboxOwnerName;
        }

        /// <summary>
        /// Gets the domain name from owner field.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static string getOwnerName(string input)
        {
            // Passes the input straight to OwnerFieldPopulation.getOwnerName and returns its
            // result unchanged.
            return Pelvevel.Utils.OwnerFieldPopulation.getOwnerName(input);
        }

        #endregion Methods Common to Container Types
    }
}
