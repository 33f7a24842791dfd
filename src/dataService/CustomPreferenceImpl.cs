/*
 * Reads the admin preferences filtered to category 1 and turns each row into a CustomPrefValue
 * holding its site mode, name and value, appended to resp.customPrefList. A row whose site-mode
 * text does not parse into SiteMode is logged and skipped, and the remaining rows still load. Any
 * other failure is logged and recorded as one CUSTOM_PREFERENCE_IMPL_ERROR carrying the exception
 * message.
 */
using System;
using DM2ContentIndexingMsg;
using System.Data;
using System.Collections.Generic;
using DM2WebDB;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.dataService
{
    public class CustomPreferenceImpl : IDataService
    {
        public void execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.customPrefList == null)
                resp.customPrefList = new List<CustomPrefValue>();

            getCustomPreferences(ref resp);
        }
       
        private void getCustomPreferences(ref DataServiceResp resp)
        {
            GlobalInitializer.getLogger().DebugLvl("CustomPreferenceImpl::getCustomPreferences", 3, "Request received.. "); 
            try
            {
                dmAdminPref adminObject = new dmAdminPref();
                // The filter is set through the indexer, keyed by the enum member name, before
                // getAdminPref runs the query.
                adminObject[dmAdminPref.eFilterCondition.PREFERENCE_CATEGORY.ToString()] = 1;
                DataTable  prefTable  = adminObject.getAdminPref();

                CustomPrefValue custPref = null;
                if (prefTable != null && prefTable.Rows.Count > 0)
                {
                    foreach (DataRow row in prefTable.Rows)
                    {                        
                        custPref = new CustomPrefValue();
                        try
                        {
                            // Enum.Parse is case-sensitive here: "COMPLIANCE" parses and
                            // "compliance" throws. A numeric string such as "1" also parses, even
                            // if no member has that value.
                            custPref.siteMode = (SiteMode)Enum.Parse(typeof(SiteMode), row[((dmAdminPref.ePreferenceValue)(0)).ToString()].ToString());
                        }
                        catch(Exception e)
                        {
                            GlobalInitializer.getLogger().DebugLvl("CustomPreferenceImpl::getCustomPreferences", 1, "Exception during parsing");
                            GlobalInitializer.getLogger().logException("CustomPreferenceImpl::getCustomPreferences", e);
                            // Skips only this row. The half-filled object is dropped and is never
                            // added.
                            continue;
                        }                        
                        custPref.prefName = row[((dmAdminPref.ePreferenceValue)(1)).ToString()].ToString();
                        custPref.prefValue = row[((dmAdminPref.ePreferenceValue)(2)).ToString()].ToString();
                        resp.customPrefList.Add(custPref);
                    }
                }
                else
                {
                    // A null or empty table is only logged and adds no error.
                    GlobalInitializer.getLogger().DebugLvl("CustomPreferenceImpl::getCustomPreferences", 2, "No Custom Preference are available");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("CustomPreferenceImpl::getCustomPreferences", e);
                resp.errList.Add(createErrorObj((Int32)ServerErrorCodes.CUSTOM_PREFERENCE_IMPL_ERROR,e.Message));                
            }
        }

        /// <summary>
        /// Same shape as DataServiceImpl.createErrorObj: the code and message are copied into a new
        /// Error.
        /// </summary>
        private Error createErrorObj(int code, String message)
        {
            Error errObj = new Error();
            errObj.errorCode = code;
            errObj.errLogMessage = message;
            return errObj;
        }
        public void refresh(){
            
        }
    }
}
