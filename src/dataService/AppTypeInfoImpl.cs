/*
 * Loads application type rows from the database once per process and keeps them in static fields.
 * These hold the raw DataTable, a list of AppTypeInfo objects, a map from group resource key to
 * app type IDs, and sets of the IDs flagged as email types and as file types. The static
 * constructor fills all of these before any member is used, and the static properties expose the
 * same shared instances to every caller. The data-service execute method returns the cached list,
 * reloading only that list if it is null; refresh does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DM2WebLib;

using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    /// <summary>
    /// Implementations of app data info. gets master set of App Type Data.
    /// </summary>
    public class AppTypeInfoImpl : IDataService
    {
        
        //Constructor

        static AppTypeInfoImpl()
        {
            // Runs once, before the first access to any static member or instance, so the
            // properties below return loaded data. An exception here would surface as
            // TypeInitializationException on later use of the type.
            InitializeDataStructures();
        }

        /// <summary>
        /// Static Data members to have single copy and  on demand being loanded from front end
        /// </summary>
        private static Dictionary<string, List<int>> appTypeGroupToAppTypeMap;
        /// <summary>
        /// Null when the loaded DataTable was null; execute then retries the load for this list
        /// only.
        /// </summary>
        private static List<AppTypeInfo> listOfAppTypeData;
        private static DataTable appTypeDataTable;
        /// <summary>
        /// Filled during the initial load with IDs whose isemailapp or isfileapp column is greater
        /// than zero; one app type can be in both sets.
        /// </summary>
        private static HashSet<int> EmailAppTypes;
        private static HashSet<int> FileAppTypes;

        /// <summary>
        /// These properties return the shared static instances themselves, so a change made by one
        /// caller is seen by all others.
        /// </summary>
        public static DataTable AppTypeDataTable
        {
            get
            {
                return appTypeDataTable;
            }
        }

        public static List<AppTypeInfo> AppTypeInfoList
        {
            get
            {
                return listOfAppTypeData;
            }
        }
        
        public static Dictionary<string, List<int>> AppTypeGroupMap
        {
            get
            {
                return appTypeGroupToAppTypeMap;
            }
        }

        public static HashSet<int> FileAppTypeSet
        {
            get
            {
                return FileAppTypes;
            }
        }

        public static HashSet<int> EmailAppTypeSet
        {
            get
            {
                return EmailAppTypes;
            }
        }
        
        void IDataService.execute(ref DM2ContentIndexingMsg.DataServiceResp resp, int ccn, string userGUID)
        {
            // Guarantees the response has an error list, although nothing is added to it here.
            if (resp.errList == null)
            {
                resp.errList = new List<DM2ContentIndexingMsg.Error>();
            }

            // load app data
            if (listOfAppTypeData == null)
            {
                // Passing null for both ref sets turns off set population in getAppTypeData, so
                // this reload updates only the list. The DataTable, the group map and the email
                // and file sets keep their startup values.
                HashSet<int> junkSink = null;
                listOfAppTypeData = getAppTypeData(new DM2WebDB.dmAppTypeData().GetAppTypeDataInstace().Select(), ref junkSink, ref junkSink);
            }
            // The response receives the shared cached list, not a copy.
            resp.listOfAppTypes = listOfAppTypeData;
        }

        /// <summary>
        /// convert list of app type info objects to a map of group resource key to list of app type ids
        /// </summary>
        /// <param name="appTypeInfoList"></param>
        /// <returns></returns>
        private static Dictionary<string, List<int>> getAppTypesForAppTypeGroups(List<AppTypeInfo> appTypeInfoList)
        {
            // Builds the map in one pass: the first app type for a key creates its list and later
            // ones append, so IDs keep row order. Rows 1:A, 2:B, 3:A give A mapped to [1, 3] and B
            // to [2]. A null or empty input yields an empty map.
            Dictionary<string, List<int>> groupAppTypeMap = new Dictionary<string, List<int>>();
            List<int> AppTypeIds = null;
            if (appTypeInfoList != null && appTypeInfoList.Count > 0)
            {
                foreach (var appTypeInfo in appTypeInfoList)
                {
                    //create new list 
                    if (!groupAppTypeMap.ContainsKey(appTypeInfo.groupNameResourceKey))
                    {
                        AppTypeIds = new List<int>();
                        AppTypeIds.Add(appTypeInfo.appTypeId);
                        groupAppTypeMap.Add(appTypeInfo.groupNameResourceKey, AppTypeIds);
                    }
                    else //add to existing list
                    {
                        AppTypeIds = groupAppTypeMap[appTypeInfo.groupNameResourceKey];
                        AppTypeIds.Add(appTypeInfo.appTypeId);
                    }
                }
            }

            return groupAppTypeMap;
        }

        /// <summary>
        /// gets AppTypeinfo from source DB an returns list of application type.. This method is currently 
        /// used by web UI client only
        /// </summary>
        /// <param name="appTypeDT"></param>
        /// <returns></returns>
        private static List<DM2ContentIndexingMsg.AppTypeInfo> getAppTypeData(DataTable appTypeDT, ref HashSet<int> emailAppTypeSet, ref HashSet<int> fileAppTypeSet)
        {
            // The result stays null for a null DataTable and is an empty list for a table with no
            // rows. The sets are filled only when both ref sets are non-null; supplying just one
            // fills neither.
            List<DM2ContentIndexingMsg.AppTypeInfo> appTypeInfoList = null;

            //if email or file setsare provided then populate while generating app type list
            int populateEmailFileSets = (emailAppTypeSet == null || fileAppTypeSet == null ? 0 : 1);

            if (appTypeDT != null)
            {
                appTypeInfoList = new List<AppTypeInfo>();
                if (appTypeDT != null && appTypeDT.Rows.Count > 0)
                {
                    AppTypeInfo appTypeInfo = null;
                    foreach (DataRow apptype in appTypeDT.Rows)
                    {
                        appTypeInfo = new AppTypeInfo();
                        // Columns are read by the names from the column enum. Convert.ToInt32
                        // throws on a DBNull value, while Convert.ToString turns DBNull into an
                        // empty string.
                        appTypeInfo.appTypeId = Convert.ToInt32(apptype[DM2WebDB.AppTypeDataColumns.apptypeid.ToString()]);
                        appTypeInfo.groupName = Convert.ToString(apptype[DM2WebDB.AppTypeDataColumns.groupname.ToString()]);
                        appTypeInfo.groupNameResourceKey = Convert.ToString(apptype[DM2WebDB.AppTypeDataColumns.groupnameresourcekeystr.ToString()]); //groupnameresourcekeystr
                        // A flag counts as set for any value above zero, so 2 gives true while 0
                        // or a negative value gives false.
                        appTypeInfo.isEmailAppType = (Convert.ToInt32(apptype[DM2WebDB.AppTypeDataColumns.isemailapp.ToString()]) > 0);
                        appTypeInfo.isFileAppType = (Convert.ToInt32(apptype[DM2WebDB.AppTypeDataColumns.isfileapp.ToString()])>0);
                        appTypeInfo.isOnlineAppType = (Convert.ToInt32(apptype[DM2WebDB.AppTypeDataColumns.isonlineapp.ToString()]) > 0);
                        appTypeInfo.isOfflineAppType = (Convert.ToInt32(apptype[DM2WebDB.AppTypeDataColumns.isofflineapp.ToString()]) > 0);
                        appTypeInfoList.Add(appTypeInfo);

                        //in case of File and Email types, populate DataStructures..
                        if (appTypeInfo.isFileAppType && populateEmailFileSets == 1)
                        {
                            fileAppTypeSet.Add(appTypeInfo.appTypeId);
                        }
                        if (appTypeInfo.isEmailAppType && populateEmailFileSets == 1)
                        {
                            emailAppTypeSet.Add(appTypeInfo.appTypeId);
                        }

                    }
                }
            }

            return appTypeInfoList;
        }

        //
        //Supporting methods
        //
        private static void InitializeDataStructures()
        {
            // Order matters: the sets must exist before getAppTypeData runs so that it fills them,
            // and the list must be built before it is grouped.
            EmailAppTypes = new HashSet<int>();
            FileAppTypes = new HashSet<int>();
            // The raw DataTable is kept alongside the list built from it and is exposed through
            // AppTypeDataTable.
            appTypeDataTable = new DM2WebDB.dmAppTypeData().GetAppTypeDataInstace().Select();
            listOfAppTypeData = getAppTypeData(appTypeDataTable, ref EmailAppTypes, ref FileAppTypes);
            appTypeGroupToAppTypeMap = getAppTypesForAppTypeGroups(listOfAppTypeData);
        }

        public void refresh()
        {
        }
    }
}
