/*
 * Base helper for pages in this UI. It sets up a debug logger on demand, turns restore-bin rows
 * into parsed result items, sorts items into restore request lists, and escapes text for
 * JavaScript literals. The two bin readers query dmRestoreBinItem and parse each row's stored XML
 * into a ResultItem. They copy the id, review attribute and comments onto it, then wrap it with
 * its restore status in a ResultItemDataHolder. addRestoreSearchItems turns one ResultItem into a
 * PowerRstSearchItem and picks the target list from the restore mode and status.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;

using DM2WebLib;
using DM2WebLib.Result_XML_Classes;
using DM2WebDB;
using CVGuiMsg;

using System.Net.Http;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;


namespace DM2WebUI
{
    /// <summary>
    /// Summary description for DM2Page.
    /// </summary>
    public class DM2Page
    {
        /// <summary>
        /// Created lazily in InitializeCulture and stays null until that succeeds.
        /// </summary>
        public EvDebugDM2Wrapper debug;
        public bool isTaggingLicense;
        public bool IsValidRecordCenterLicense;


        public DM2Page()
        {
        }

        /// <summary>
        /// Runs the LocalizeStrings hook, which does nothing here unless a subclass overrides it.
        /// </summary>
        protected void OnInit(EventArgs e)
        {
            LocalizeStrings();
        }

        /// <summary>
        /// Assign all localizable strings in the UI.
        /// </summary>
        protected virtual void LocalizeStrings() { }

        protected void InitializeCulture()
        {
            string FIL = "DM2Page:InitializeCulture";
            try
            {
                // The wrapper is created only once. If its construction throws, debug stays null,
                // so the catch below has nothing to log to and the error is dropped.
                if (debug == null)
                    debug = new EvDebugDM2Wrapper(dmConf.getFocus(), dmConf.getApplicationName());
                }
            catch (Exception genExp)
            {
                if (debug != null)
                    debug.DebugLvl(FIL, 1, genExp.StackTrace);
            }
        }

        protected virtual void setErrorLabel(string err)
        {

        }

        #region utility functions
        public void setRestoreBinID(string restoreBinName, bool set, ref string _restBindID)
        {
        }

        /// <summary>
        /// Returns null, not an empty list, when the container has no non-restored rows, so callers
        /// must check for null. Rows whose XML fails ParseXML are skipped, so the list can hold
        /// fewer entries than there are rows.
        /// </summary>
        protected ArrayList GetRestoreBinItemsByContainerID(string containerId)
        {
            ArrayList rsItemArrayList = null;

            dmRestoreBinItem binItem = new dmRestoreBinItem();
            DataTable binItemDT = binItem.SelectNonRestoredItemsByContainerId(containerId);

            if (binItemDT.Rows.Count > 0)
            {
                rsItemArrayList = new ArrayList();

                foreach (DataRow binItemRow in binItemDT.Rows)
                {
                    string r_xml = binItemRow[dmResultSet.Columns.r_xml.ToString()].ToString();
                    string r_itemID = binItemRow[dmResultSet.Columns.r_itemID.ToString()].ToString();
                    string comments = binItemRow[dmResultSet.Columns.ItemLevelComments.ToString()].ToString();

                    // Convert.ToInt32 throws on DBNull, and the direct enum cast needs the column
                    // to unbox as the enum's underlying type. Either failure aborts the whole
                    // read.
                    int attributes = Convert.ToInt32(binItemRow[dmResultSet.Columns.ItemReviewAttribute.ToString()]);
                    dmResultSet.ERestoreStatus reStatus = (dmResultSet.ERestoreStatus)binItemRow[dmResultSet.Columns.RestoreStatus.ToString()];

                    ResultItem restoreItem = new ResultItem();
                    if (restoreItem.ParseXML(r_xml))
                    {
                        restoreItem.ResultItemID = r_itemID;
                        restoreItem.Attribute = attributes;
                        restoreItem.Comments = comments;
                        rsItemArrayList.Add(new ResultItemDataHolder(restoreItem, reStatus));
                    }
                }
            }
            return rsItemArrayList;
        }

        protected string ProgressHiddenValues
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// Same row-to-holder conversion as GetRestoreBinItemsByContainerID, but rows are selected
        /// by a list of item GUIDs within one restore bin. A null list returns null without
        /// querying.
        /// </summary>
        private ArrayList GetRestoreBinItemsByItemGUID(ArrayList listItemGUIDs, string _restBindID)
        {
            ArrayList rsItemArrayList = null;
            if (listItemGUIDs != null)
            {
                //even a single quote should be escaped here
                const string delimiter = "''";
                String strListItemGuids = String.Empty;
                // Builds a comma-separated list: GUIDs a and b give ''a'',''b'', and a quote
                // inside a GUID becomes four quotes. An empty list yields an empty string, which
                // is still passed to the query.
                for (int kj = 0; kj < listItemGUIDs.Count; kj++)
                {
                    String guid = listItemGUIDs[kj].ToString().Replace("'", "''''");
                    if (kj == listItemGUIDs.Count - 1)
                    {
                        strListItemGuids += (delimiter + guid + delimiter);
                    }
                    else
                    {
                        strListItemGuids += (delimiter + guid + delimiter + ",");
                    }
                }

                dmRestoreBinItem binItem = new dmRestoreBinItem();
                DataTable binItemDT = binItem.SelectNonRestoredItemsByResultSetItemsList(strListItemGuids, _restBindID);

                if (binItemDT.Rows.Count > 0)
                {
                    rsItemArrayList = new ArrayList();

                    foreach (DataRow binItemRow in binItemDT.Rows)
                    {
                        string r_xml = binItemRow[dmResultSet.Columns.r_xml.ToString()].ToString();
                        string r_itemID = binItemRow[dmResultSet.Columns.r_itemID.ToString()].ToString();
                        int attributes = Convert.ToInt32(binItemRow[dmResultSet.Columns.ItemReviewAttribute.ToString()]);

                        dmResultSet.ERestoreStatus reStatus = (dmResultSet.ERestoreStatus)binItemRow[dmResultSet.Columns.RestoreStatus.ToString()];
                        string comments = binItemRow[dmResultSet.Columns.ItemLevelComments.ToString()].ToString();

                        ResultItem restoreItem = new ResultItem();
                        if (restoreItem.ParseXML(r_xml))
                        {
                            restoreItem.ResultItemID = r_itemID;
                            restoreItem.Attribute = attributes;
                            restoreItem.Comments = comments;
                            rsItemArrayList.Add(new ResultItemDataHolder(restoreItem, reStatus));
                        }
                    }
                }
            }
            return rsItemArrayList;
        }

        /// <summary>
        /// The item starts with the bare FileName. Email items get their link name, blank when
        /// Links is null, and file-system items outside PST restores switch to the full FilePath.
        /// </summary>
        private void addRestoreSearchItems(ResultItem eachItem, dmResultSet.ERestoreStatus status, bool isPSTRestore, bool isRestoreToZIP, bool isLegalHold, ref InsertPowerRstSearchPathReq rstSearchItemList, ref InsertPowerRstSearchPathReq restoredList, ref Double toBeViewedTotalSizeInKB)
        {
            PowerRstSearchItem searchItem = new PowerRstSearchItem(0, 0, eachItem.CommCellNo, eachItem.AppType, eachItem.AppId, (int)eachItem.AFileId, (long)eachItem.AFileOffset, eachItem.FileName, "");

            if (Utilities.isEmailTypeIDA(eachItem.AppType) == true)
            {
                EMail email = (EMail)((dmResultBase)eachItem).GetNode(typeof(AppTypeSpecific).ToString()).GetNode(typeof(EMail).ToString());
                searchItem.exchLinkName = email.Links;

                if (email.Links == null)
                {
                    searchItem.exchLinkName = "";
                }
            }
            else if ((isPSTRestore == false) && (Utilities.isFileSystemTypeIDA(eachItem.AppType)) == true)
            {
                searchItem.fileName = eachItem.FilePath;
            }

            searchItem.status = (int)status;

            // Ordinary restore: items not yet failed or complete are queued and their size is
            // added to the running KB total, while failed or complete items go to restoredList.
            // For example, a pending 120 KB item raises the total by 120, and a COMPLETE item
            // leaves it unchanged.
            if ((isPSTRestore == false) && (isLegalHold == false))
            {
                if ((searchItem.status != (int)dmResultSet.ERestoreStatus.STATUS_FAILED) && (searchItem.status != (int)dmResultSet.ERestoreStatus.COMPLETE))
                {
                    rstSearchItemList.AddRestoreItem(searchItem);
                    toBeViewedTotalSizeInKB = toBeViewedTotalSizeInKB + eachItem.SizeinKB;
                }
                else
                {
                    // exclude already succeed or failed PST node
                    restoredList.AddRestoreItem(searchItem);
                }
            }
            else
            {
                // Legal hold queues every item regardless of status and adds no size. A PST
                // restore queues only email items and drops everything else.
                if (isLegalHold == true)
                {
                    rstSearchItemList.AddRestoreItem(searchItem);
                }
                else if (((isPSTRestore == true) && (Utilities.isEmailTypeIDA(eachItem.AppType) == true)))
                {
                    rstSearchItemList.AddRestoreItem(searchItem);
                }
            }
        }
        #endregion

        /// <summary>
        ///  Escapes a string for use inside a JavaScript string literal
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string EncodeJSString(string s)
        {
            // Builds the result one character at a time; a null input throws when enumerated.
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                // Only these eight characters are escaped; everything else, including other
                // control characters, is copied as is. For example, a'b becomes a\'b and a tab
                // becomes \t. Escaping both quote types lets the output sit inside either single-
                // or double-quoted literals.
                switch (c)
                {
                    case '\"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\'': sb.Append("\\\'"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Instance shortcut to the static encoder.
        /// </summary>
        protected string EncodeJavaScriptString(string s)
        {
            return EncodeJSString(s);
        }
    }

    #region Data Holder For Hidden Field
    /// <summary>
    /// Pairs a parsed result item with its restore status. The bin readers above create one for
    /// each successfully parsed row, and both properties can be reassigned.
    /// </summary>
    public class ResultItemDataHolder
    {
        private ResultItem _item;
        private dmResultSet.ERestoreStatus _status;
        public ResultItemDataHolder(ResultItem item, dmResultSet.ERestoreStatus status)
        {
            _item = item;
            _status = status;
        }

        public ResultItem ResultItemData
        {
            get { return _item; }
            set { _item = value; }
        }

        public dmResultSet.ERestoreStatus RestoreStatus
        {
            get { return _status; }
            set { _status = value; }
        }
    }
    #endregion

}
