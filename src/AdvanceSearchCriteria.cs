/*
 * Builds the advanced-search form description for a view. Group rows read from the database become
 * group entries, each with two operator lists and a maximum count. Each group is then filled with
 * its field rows, and the group with ID 8 has its first field fanned out into one field per
 * content entity from the data service. Both public methods read the group table and hand it to
 * the shared builder. The builder must run populateSearchFields before populateEntities, because
 * the latter uses the first loaded field as a template. Comma-separated columns become item lists
 * through GetItemList, and any exception while building is returned as error code 9000 instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using com.pelvevel.biz.dataService;
using DM2ContentIndexingMsg;
using AppMsg;

public class AdvanceSearchCriteria
{
    /// <summary>
    /// Reads group rows for the view, limited by the request's groupId, and converts them through
    /// the shared builder.
    /// </summary>
    public GetAdvanceSearchGroupDataResp GetFiltersGroupFields(GetAdvanceSearchGroupDataReq req)
    {
        DM2WebDB.dmAdvSearchGroupData DBObj = new DM2WebDB.dmAdvSearchGroupData();

        DataTable queryGroupData = DBObj.GetAdvSearchGroupData(req.ViewName, req.groupId);
        return GetAdvanceSearchGroupData(queryGroupData, req.ViewName);
    }

    public GetAdvanceSearchGroupDataResp GetAdvSearchGroupData(GetAdvanceSearchGroupDataReq req)
    {
        DM2WebDB.dmAdvSearchGroupData DBObj = new DM2WebDB.dmAdvSearchGroupData();

        // Passes -1 as the group ID instead of a value from the request; apart from that it is the
        // same as GetFiltersGroupFields.
        DataTable queryGroupData = DBObj.GetAdvSearchGroupData(req.ViewName, -1);
        return GetAdvanceSearchGroupData(queryGroupData, req.ViewName);
    }

    /// <summary>
    /// Returns a response with searchGroupData left null and no error when the table is null or has
    /// no rows.
    /// </summary>
    private GetAdvanceSearchGroupDataResp GetAdvanceSearchGroupData(DataTable queryGroupData, string viewName)
    {
        GetAdvanceSearchGroupDataResp resp = new GetAdvanceSearchGroupDataResp();
        try
        {
            if (queryGroupData != null && queryGroupData.Rows.Count > 0)
            {
                List<AdvanceSearchGroupData> listSearchGroupData = null;
                listSearchGroupData = new List<AdvanceSearchGroupData>();
                AdvanceSearchGroupData eachSearchGroupData = null;

                foreach (DataRow eachRow in queryGroupData.Rows)
                {
                    eachSearchGroupData = new AdvanceSearchGroupData();

                    // int.Parse throws on an empty or non-numeric GroupID or MaxCount. The catch
                    // below then turns the whole call into an error response, and the groups
                    // already built are discarded because the list is attached only after the
                    // loop.
                    eachSearchGroupData.groupID = int.Parse(eachRow[DM2WebDB.dmAdvSearchGroupData.Columns.GroupID.ToString()].ToString());
                    eachSearchGroupData.groupName = eachRow[DM2WebDB.dmAdvSearchGroupData.Columns.GroupName.ToString()].ToString();

                    List<CommonDataItem> listInterGroupOperators = new List<CommonDataItem>();
                    CommonDataItem cmmData = null;
                    string interGroups = eachRow[DM2WebDB.dmAdvSearchGroupData.Columns.InterGroupOperators.ToString()].ToString();
                    string[] groups = null;

                    // A blank column yields an empty list. Otherwise each comma-separated piece
                    // becomes one item without trimming, so "AND, OR" gives the names "AND" and "
                    // OR".
                    if (interGroups != null && !interGroups.Trim().Equals(string.Empty))
                    {
                        groups = interGroups.Split(',');

                        for (int groupIndex = 0; groupIndex < groups.Length; groupIndex++)
                        {
                            cmmData = new CommonDataItem();
                            cmmData.name = groups[groupIndex].ToString();

                            listInterGroupOperators.Add(cmmData);
                        }
                    }

                    eachSearchGroupData.intraGroupOperators = listInterGroupOperators;

                    List<CommonDataItem> listIntraGroupOperators = new List<CommonDataItem>();
                    cmmData = null;
                    string interFields = eachRow[DM2WebDB.dmAdvSearchGroupData.Columns.IntraGroupOperators.ToString()].ToString();

                    if (interFields != null && !interFields.Trim().Equals(string.Empty))
                    {
                        groups = interFields.Split(',');

                        for (int fieldIndex = 0; fieldIndex < groups.Length; fieldIndex++)
                        {
                            cmmData = new CommonDataItem();
                            cmmData.name = groups[fieldIndex].ToString();

                            listIntraGroupOperators.Add(cmmData);
                        }
                    }
                    eachSearchGroupData.interFieldOperators = listIntraGroupOperators;

                    eachSearchGroupData.maxCount = int.Parse(eachRow[DM2WebDB.dmAdvSearchGroupData.Columns.MaxCount.ToString()].ToString()); 

                    // Fields must be loaded before populateEntities runs, since it needs the
                    // group's first field as a template.
                    populateSearchFields(viewName, eachSearchGroupData);
                    // Only the group whose ID is 8 gets entity-derived fields.
                    if(eachSearchGroupData.groupID == 8)
                    {
                        populateEntities(eachSearchGroupData);
                    }
                    listSearchGroupData.Add(eachSearchGroupData);
                }

                resp.searchGroupData = listSearchGroupData;
            }
        }
        catch (Exception e)
        {
            Error err = new Error();
            // Only the stack trace is kept, not the exception message or type.
            err.errLogMessage = e.StackTrace;
            err.errorCode = 9000;
            resp.err = err;
        }
        return resp;
    }

    /// <summary>
    /// Relabels the group's first field with the first entity's label and name, then appends one
    /// new field for each remaining entity. The new fields copy the first field's type, container,
    /// defaults, index profile GUID, operators and control type, but not its fieldGuid, monikerType
    /// or initialDefaultValue. For entities A, B, C and fields [F, G], the result is [F as A, G, B,
    /// C]. Does nothing if there are no entities or the group has no fields.
    /// </summary>
    private void populateEntities(AdvanceSearchGroupData eachSearchGroupData)
    {
        List<ContentEntity> entityList = getEntities();
        if (entityList == null || entityList.Count <= 0)  return;
        ContentEntity eachEntity;
        eachEntity = entityList[0];
        if(eachSearchGroupData.searchFieldData == null || eachSearchGroupData.searchFieldData.Count <= 0) return;
        AdvanceSearchFieldData entSearchFieldData = eachSearchGroupData.searchFieldData[0];

        AdvanceSearchFieldData newadvData = null;

        for (int Index = 0; Index < entityList.Count; Index++)
        {
            eachEntity = entityList[Index];

            if(Index > 0)
            {
                newadvData = new AdvanceSearchFieldData();
                setEachSearchFieldDataForEntities(eachEntity, newadvData);
                newadvData.dataType = entSearchFieldData.dataType;
                newadvData.container = entSearchFieldData.container;
                // The lists are assigned by reference, so every entity field shares the template's
                // list instances, and changing one changes them all.
                newadvData.defaultValues = entSearchFieldData.defaultValues;
                newadvData.IndexProfileFieldGuid = entSearchFieldData.IndexProfileFieldGuid;
                newadvData.intraFieldOperators = entSearchFieldData.intraFieldOperators;
                newadvData.uiControlType = entSearchFieldData.uiControlType;
                eachSearchGroupData.searchFieldData.Add(newadvData);
            }
            else
            {
                setEachSearchFieldDataForEntities(eachEntity, entSearchFieldData);
            }
        }
    }

    private void setEachSearchFieldDataForEntities(ContentEntity eachEntity, AdvanceSearchFieldData entSearchFieldData)
    {
        // Falls back to internalName when localeName or entityName is null or empty.
        entSearchFieldData.fieldLabel = !string.IsNullOrEmpty(eachEntity.localeName) ? eachEntity.localeName : eachEntity.internalName;
        entSearchFieldData.fieldName = !string.IsNullOrEmpty(eachEntity.entityName) ? eachEntity.entityName : eachEntity.internalName;
    }

    private List<ContentEntity> getEntities()
    {
        DataServiceReq req = new DataServiceReq();
        req.className = new List<string>();
        req.className.Add("ContentEntity");

        DataServiceImpl dataImpl = new DataServiceImpl();
        // The returned list may be null; populateEntities checks for that before using it.
        DataServiceResp response = dataImpl.GetData(req);
        return response.listOfContentEntity;
    }

    /// <summary>
    /// Loads the field rows for one group and replaces its searchFieldData. When the query returns
    /// no rows, the group's field list is left as it was, which is null for a freshly built group.
    /// </summary>
    private void populateSearchFields(string viewName, AdvanceSearchGroupData eachSearchGroupData)
    {
        DM2WebDB.dmAdvSearchFieldData dmAdvSearchFieldData = new DM2WebDB.dmAdvSearchFieldData();
        DataTable queryFieldData = dmAdvSearchFieldData.GetAdvSearchFieldData(viewName, eachSearchGroupData.groupID);

        if (queryFieldData != null && queryFieldData.Rows.Count > 0)
        {
            List<AdvanceSearchFieldData> listFieldData = null;
            listFieldData = new List<AdvanceSearchFieldData>();
            AdvanceSearchFieldData eachSearchFieldData = null;

            if (queryFieldData.Rows == null || queryFieldData.Rows.Count <= 0)
                return;

            foreach (DataRow eachRow in queryFieldData.Rows)
            {
                eachSearchFieldData = new AdvanceSearchFieldData();

                eachSearchFieldData.fieldGuid = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.FieldGuid.ToString()].ToString();
                eachSearchFieldData.fieldName = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.FieldName.ToString()].ToString();
                eachSearchFieldData.fieldLabel = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.FieldLabel.ToString()].ToString();
                eachSearchFieldData.dataType = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.DataType.ToString()].ToString();
                eachSearchFieldData.container = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.Container.ToString()].ToString();
                // Field<int> throws if the MonikerType column is DBNull, which sends the whole
                // request to the error path.
                eachSearchFieldData.monikerType = (MonikerType)(eachRow.Field<int>(DM2WebDB.dmAdvSearchFieldData.Columns.MonikerType.ToString()));
                
                string initDefValue = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.InitialDefaultValue.ToString()].ToString();
                // GetItemList always returns at least one item, so a blank column still sets
                // initialDefaultValue, in that case to an item with an empty name.
                List<CommonDataItem> initDefValueItemList = GetItemList(initDefValue);
                if(initDefValueItemList != null && initDefValueItemList.Count > 0)
                {
                    eachSearchFieldData.initialDefaultValue = initDefValueItemList[0];
                }

                if (eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.IndexProfileFieldGuid.ToString()] != System.DBNull.Value)
                {
                    eachSearchFieldData.IndexProfileFieldGuid = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.IndexProfileFieldGuid.ToString()].ToString();
                }
                else
                {
                    eachSearchFieldData.IndexProfileFieldGuid = string.Empty;
                }
                string intraOperator = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.IntraFieldOperators.ToString()].ToString();
                List<CommonDataItem> intraList = GetItemList(intraOperator);
                eachSearchFieldData.intraFieldOperators = intraList;

                eachSearchFieldData.uiControlType = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.UIControlType.ToString()].ToString();
                string defValue = eachRow[DM2WebDB.dmAdvSearchFieldData.Columns.DefaultValues.ToString()].ToString();
                List<CommonDataItem> defaultList = GetItemList(defValue);
                
                // For moniker-backed fields, each key and display-name pair from the moniker
                // lookup is appended after the comma-separated defaults with isMoniker set.
                if (eachSearchFieldData.monikerType != MonikerType.None)
                {
                    Dictionary<string, string> itemListDic = new DM2WebDB.dmMoniker().GetMonikerNames(eachSearchFieldData.monikerType, 0);
                    if(itemListDic != null)
                    {
                        List<CommonDataItem> monikerItemList = new List<CommonDataItem>();
                        foreach(string item in itemListDic.Keys)
                        {
                            monikerItemList.Add(new CommonDataItem()
                            {
                                name = item,
                                displayName = itemListDic[item],
                                isMoniker = true
                            });
                        }
                        // defaultList is never null here, because GetItemList always returns a
                        // list.
                        defaultList.AddRange(monikerItemList);
                    }
                }

                eachSearchFieldData.defaultValues = defaultList;
                
                listFieldData.Add(eachSearchFieldData);
            }

            eachSearchGroupData.searchFieldData = listFieldData;
        }
    }

    /// <summary>
    /// Splits the input on commas into items. A piece with '^' after its first character is read as
    /// id^name, so "12^Open" gives id 12 and name "Open", while "x^Open" gives name "Open" with no
    /// id set. A piece starting with '^' is kept whole, and any parts after a second '^' are
    /// dropped. An empty input yields one item with an empty name.
    /// </summary>
    private List<CommonDataItem> GetItemList(string values)
    {
        List<CommonDataItem> itemList = new List<CommonDataItem>();
        string[] strValues = values.Split(',');
        CommonDataItem intraData = null;

        char[] guidSeparator = { '^' };
        string[] guidResult;
        int id;

        for (int fieldIndex = 0; fieldIndex < strValues.Length; fieldIndex++)
        {
            intraData = new CommonDataItem();
            intraData.name = strValues[fieldIndex].ToString();

            if(intraData.name != null && intraData.name.IndexOf("^") > 0)
            {
                guidResult = intraData.name.Split(guidSeparator);
                if(guidResult!= null && guidResult.Length >= 2)
                {
                    intraData.name = guidResult[1];
                    if (Int32.TryParse(guidResult[0], out id))
                    {
                        intraData.id = id;
                    }
                }
            }

            itemList.Add(intraData);
        }

        return itemList;
    }

}
