/*
 * Loads application type ids with their group names once from the data service into a static
 * bidirectional map, then answers id-to-name lookups from that map. Call initialize before
 * getName, because getName reads the map without a null check. initialize builds its request with
 * createDataServiceReq and fills the map only when the response carries an empty error list. On
 * any other response it logs each returned error through printError.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib;

namespace com.pelvevel.biz.export
{
    public class AppTypeMapping
    {
        /// <summary>
        /// Shared by all callers. It stays null until initialize runs, and it maps appTypeId to
        /// groupName.
        /// </summary>
        protected static BiDirectionalCollection<int, string> appTypeInfoMap;

        internal static string getName(int appTypeId)
        {
            // Only the first pair found for the id is used. A null or empty result falls back to
            // "Unknown Type".
            List<KeyValuePair<int, string>> appTypeNameList = appTypeInfoMap.FindByKey(appTypeId);
            
            if (appTypeNameList != null && appTypeNameList.Count > 0)
            {
                return appTypeNameList[0].Value;
            }
            return "Unknown Type";
        }


        public static void initialize()
        {
            string ClassName = "AppTypeMapping:initialize";
            // The map is assigned before the fetch, so a failed load leaves an empty map and later
            // calls do not retry.
            if (appTypeInfoMap == null)
            {
                appTypeInfoMap = new BiDirectionalCollection<int, string>();

                //create dm2dataServiceReq for AppTypeInfo
                DataServiceReq cvReq = createDataServiceReq();
                global::com.pelvevel.biz.dataService.DataServiceImpl dataSVC = new global::com.pelvevel.biz.dataService.DataServiceImpl();
                DataServiceResp cvResp = dataSVC.GetData(cvReq);
                // A null errList counts as failure here, just like a non-empty one.
                if (cvResp != null && cvResp.errList != null && cvResp.errList.Count == 0)
                {
                    //populate the map with AppTypeInfo data
                    if (cvResp.listOfAppTypes != null && cvResp.listOfAppTypes.Count > 0)
                    {
                        foreach (AppTypeInfo appType in cvResp.listOfAppTypes)
                        {
                            //key = appTypeId, value = Name
                            appTypeInfoMap.Add(appType.appTypeId, appType.groupName);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(ClassName, CVLogger.CVLogger.LogLevel.LIGHT_DEBUG, "Unable ot initialize AppTypeMappings...");
                    // cvResp may be null at this point, so the null-conditional passes null and
                    // printError logs nothing.
                    printError(cvResp?.errList, ClassName);
                }
            }
        }
        public static void printError(List<Error> list, string function)
        {
            if (list != null)
            {
                foreach (Error err in list)
                {
                    GlobalInitializer.getLogger().Error(function, "Err Message:[{0}] and Err Code:[{1}]", err.errLogMessage, err.errorCode);
                }
            }

        }
        /// <summary>
        /// Asks only for the AppTypeInfo class, with an empty user guid and ccn set to 2.
        /// </summary>
        private static DataServiceReq createDataServiceReq()
        {
            DataServiceReq req = new DataServiceReq();
            List<string> classNames = new List<string>();
            classNames.Add("AppTypeInfo");
            req.className = classNames;
            req.userGuid = "";
            req.ccn = 2;
            return req;
        }

    }
}
