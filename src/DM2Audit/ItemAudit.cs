/*
 * Reads and writes per-item audit entries for collections. Query sends the request to the audit
 * store as XML and turns each row with a positive item key into a ParamDetails entry. It reports
 * error 1001 for a null request and 1003 for an exception. AddItemsToReviewSet fills in any
 * missing container and user GUIDs from the request and marks the event as an add-to-review-set.
 * dataBaseAuditResponse then removes duplicate parameters and inserts the event as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;

namespace com.pelvevel.biz.DM2Audit
{
    public class ItemAudit
    {
        /// <summary>
        /// The log level is read once, when the instance is created. It controls whether requests
        /// and responses are encoded to XML just for logging at level 5.
        /// </summary>
        private bool VERBOSE = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().GetLogLevel() >= 5;

        /// <summary>
        /// Queries Audit sql table for entries relevant to items within a collection
        /// </summary>
        public AuditQueryResponse Query(AuditQueryRequest request)
        {
            string function = "ItemAudit:Query";

            AuditQueryResponse resp = new AuditQueryResponse();
            try
            {
                if (request != null)
                {
                    string sRequest = DM2WebLib.XMLHelper.encode(request);

                    if (VERBOSE) GlobalInitializer.getLogger().DebugLvl(function, 5, "Request  : [{0}]", sRequest);

                    System.Data.DataTable auditValue = new DM2WebDB.dmAudit().GetAuditValue(sRequest);

                    if (auditValue != null && auditValue.Rows != null && auditValue.Rows.Count > 0)
                    {
                        // Each chained Select wraps the previous anonymous object, so a.a.a.row is
                        // the original DataRow. Rows whose item key is 0 or less are dropped; a
                        // null item key makes Field<long> throw, which is reported as error 1003.
                        resp.paramDetailsList = 
                            ((System.Collections.IEnumerable)auditValue.Rows)
                            //This contains the resultSetId: AMNT-3604
                            .Cast<System.Data.DataRow>()
                            .Select(row => new { row, ikey = row.Field<long>(DM2WebDB.dmAudit.Col_GetAuditResponse.itemKey.ToString()) })
                            .Select(a => new { a, resultSetId = a.row.Field<string>(DM2WebDB.dmAudit.Col_GetAuditResponse.resultSetId.ToString()) })
                            .Select(a => new { a, CreateTime = a.a.row.Field<DateTime?>(DM2WebDB.dmAudit.Col_GetAuditResponse.timeServer.ToString()) })
                            .Where(a => a.a.a.ikey > 0)
                            .Select(a => {
                                ParamDetails paramDetails = new ParamDetails
                                {
                                    key = a.a.a.ikey,
                                    resultSetId = a.a.resultSetId
                                };
                                paramDetails.paramValue = a.a.a.row.Field<string>(DM2WebDB.dmAudit.Col_GetAuditResponse.paramValue.ToString());
                                // The numeric paramId column is cast straight to the ParamName
                                // enum. A value with no matching member keeps its number.
                                paramDetails.name = (ParamName)a.a.a.row.Field<int>(DM2WebDB.dmAudit.Col_GetAuditResponse.paramId.ToString());
                                paramDetails.userGuid = a.a.a.row.Field<string>(DM2WebDB.dmAudit.Col_GetAuditResponse.userGuid.ToString());
                                paramDetails.userName = a.a.a.row.Field<string>(DM2WebDB.dmAudit.Col_GetAuditResponse.userName.ToString());
                                // A null server time is replaced by the DateTime for Unix second 0
                                // before converting back to Unix time. The result is stored as a
                                // string.
                                paramDetails.createDateTime = DM2WebLib.Utilities.getUnixTimeFromDateTime(a.CreateTime == null ? DM2WebLib.Utilities.getDateTimeFromUnixSeconds(0) : a.CreateTime.Value).ToString();
                                return paramDetails;
                            })
                            .ToList();
                        // containerGuid is read from the first row even if that row was dropped by
                        // the item-key filter.
                        resp.containerGuid = auditValue.Rows[0].Field<string>(DM2WebDB.dmAudit.Col_GetAuditResponse.serverGuid.ToString());
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(function, 2, "No rows were returned...");
                    }
                }
                else
                {
                    resp.err = utils.AddError(1001, "Input request is null/empty", function);
                }
            }
            catch (Exception ex)
            {
                resp.err = utils.AddError(1003, ex.Message, function);
                GlobalInitializer.getLogger().logException(function, ex);
            }

            if (VERBOSE) GlobalInitializer.getLogger().DebugLvl(function, 5, "Response : [{0}]", utils.EncodeWrapper(resp));
            return resp;
        }

        /// <summary>
        /// Audits items added to a review set
        /// </summary>
        public void AddItemsToReviewSet(ContainerItemOpearationReq request, EventOperation eventOper, GResultItems items)
        {
            string function = "ItemAudit:AddItemsToReviewSet()";

            try
            {
                if (eventOper != null)
                {
                    if (request != null)
                    {
                        // set parameters if not set
                        if (string.IsNullOrEmpty(eventOper.containerGuid) && request.container != null)
                            eventOper.containerGuid = request.container.containerGuid;
                        if (string.IsNullOrEmpty(eventOper.userGuid) && request.userInfo != null)
                            eventOper.userGuid = request.userInfo.userGuid;
                    }

                    // set required parameters
                    eventOper.type = EventType.ADD_TO_REVIEW_SET;
                    // The type and result set ids are always overwritten, whatever the caller
                    // passed in.
                    eventOper.resultSetIds = ItemUtils.GetResultSetIds(items);
                    dataBaseAuditResponse(eventOper);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(function, 2, " EventOperation input is null");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(function, ex);
            }
        }
        

        /// <summary>
        /// Inserts the item event into the audit table
        /// </summary>
        private void dataBaseAuditResponse(EventOperation eventOper)
        {
            try
            {
                if (eventOper == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("ItemAudit::dataBaseAuditResponse", 1, " EventOperation input is null");
                    return;
                }
                // Duplicates are removed before encoding, so the stored XML has one entry per
                // unique parameter, as ItemUtils.RemoveDuplicates decides.
                eventOper.paramList = ItemUtils.RemoveDuplicates( eventOper.paramList );
                string eventOperXML = DM2WebLib.XMLHelper.encode(eventOper);
                // The insert's result text is only logged. Failures are caught below and never
                // returned to the caller.
                string result = new DM2WebDB.dmAudit().InsertItemEvent(eventOperXML);
                GlobalInitializer.getLogger().DebugLvl("ItemAudit::dataBaseAuditResponse", 3, "Audit response : [{0}]", result);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("ItemAudit::dataBaseAuditResponse", ex);
            }
        }
    }
}
