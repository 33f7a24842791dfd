using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using DM2WebLib.Utils;
using DM2WebDB;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// This class eliminates duplicate excludes that appear for e.g. C1:ALL, C1:SA1 (if s1 and s2 belong to ALL)
    /// </summary>
    class AppIdNormalizer
    {
        private List<String> appIdList;
        private List<String> clientIdList;
        private List<String> commCellNumberList;

        public List<String> AppIdList
        {
            get
            {
                return appIdList;
            }
        }

        public List<String> ClientIdList
        {
            get
            {
                return clientIdList;
            }
        }
        public List<String> CommCellNumberList
        {
            get
            {
                return commCellNumberList;
            }
        }

        /// <summary>
        /// The list is kept by reference, so ShrinkAppIDs removes collapsed ids from the caller's
        /// own list as well.
        /// </summary>
        public AppIdNormalizer(List<String> appidList)
        {
            appIdList = appidList;
            clientIdList = new List<string>();
            commCellNumberList = new List<string>();
        }
        public void ShrinkAppIDs()
        {
            // Null or empty input leaves all three lists as they are: appIdList unchanged, the
            // other two empty.
            if (appIdList == null || appIdList.Count == 0)
            {
                GlobalInitializer.getLogger().Error("AppIdNormalizer::ShrinkAppIDs", "AppIDList is Empty! No galaxy security filter criteria will be created.");
                return;
            }

            DataTable dt = (new dmClient()).GetAllClientsAndSubClients();
            if (dt != null)
            {
                //Step1: Finding id of all clients, whose all subclients you want to filter
                string whereClause = String.Format(@"{0} IN ({1})",
                    dmClient.Columns.APPID, StringUtil.ToCommaSepValue(appIdList, appid => appid));

                // Rows whose app id is selected. Their client ids are checked for full coverage in
                // step 1, and their commcell numbers in step 2.
                DataView filteredView = new DataView(dt) { RowFilter = whereClause };
                DataTable distinctClientSubclientDt = filteredView.ToTable(true, new string[] { dmClient.Columns.CLIENTID.ToString() });
                DataTable distinctClientDt = filteredView.ToTable(true, new string[] { dmClient.Columns.COMMCELLNUMBER.ToString() });

                if (distinctClientSubclientDt != null && distinctClientSubclientDt.Rows.Count > 0)
                {
                    foreach (DataRow dr in distinctClientSubclientDt.Rows)
                    {
                        var tempClientId = dr[dmClient.Columns.CLIENTID.ToString()].ToString();    // This is the id of client
                        // Looks through the whole table, not the filtered view, so ls holds every
                        // app id of this client, selected or not.
                        DataRow[] distinctSubclientDr = dt.Select(string.Format("{0}={1}", dmClient.Columns.CLIENTID, tempClientId));

                        List<string> ls = new List<string>();
                        foreach (DataRow d in distinctSubclientDr)
                        {
                            ls.Add(d[dmClient.Columns.APPID.ToString()].ToString()); // to store id of all subclients of perticular client.
                        }

                        // if user slecte all subclients then remove all subclients from appej as in UI all are excludes and no inclues.
                        if (appIdList.Intersect(ls).Count() == ls.Count())
                        {
                            foreach (var d in ls)
                            {
                                // Remove drops only the first match, so a duplicated app id leaves
                                // a copy behind.
                                appIdList.Remove(d);
                            }
                            clientIdList.Add(tempClientId);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().Error("AppIdNormalizer::ShrinkAppIDs", "Could not extract distinct clients from MasterClientSubclientCommcell association map");
                }

                //Step2: Finding id of all Commcell from which client's is coming
                if (distinctClientDt != null && distinctClientDt.Rows.Count > 0)
                {
                    // Only clients collapsed in step 1 can count toward a commcell, so step 1 must
                    // run first.
                    foreach (DataRow adr in distinctClientDt.Rows)
                    {
                        var tempCcId = adr[dmClient.Columns.COMMCELLNUMBER.ToString()].ToString();

                        var dv = (new DataView(dt, string.Format("{0}={1}", dmClient.Columns.COMMCELLNUMBER, tempCcId), string.Empty, DataViewRowState.CurrentRows));
                        // Distinct client ids in this commcell, so a client with many subclients
                        // counts once.
                        var cmnDrs = dv.ToTable(true, new string[] { dmClient.Columns.CLIENTID.ToString() }).Select();

                        List<string> temp = new List<string>();
                        foreach (var cd in cmnDrs)
                        {
                            temp.Add(cd[dmClient.Columns.CLIENTID.ToString()].ToString());   // to store Id of all client of perticular commcell.
                        }

                        // if user slecte all client then remove all client from commcell as in UI all are excludes and no inclues.
                        if (temp.Intersect(clientIdList).Count() == temp.Count())
                        {
                            foreach (var cd in temp)
                            {
                                clientIdList.Remove(cd);
                            }
                            commCellNumberList.Add(tempCcId);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().Error("AppIdNormalizer::ShrinkAppIDs", "Could not extract distinct commcell numbers from MasterClientSubclientCommcell association map");
                    // This return ends the method and keeps the results of step 1.
                    return;
                }
            }
            else
            {
                GlobalInitializer.getLogger().Error("AppIdNormalizer::ShrinkAppIDs", "MasterClientSubclientCommcell association is null/empty");
            }
        }
    }
}
