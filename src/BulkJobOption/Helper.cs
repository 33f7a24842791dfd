/*
 * Static helpers for bulk jobs: they map between restore types and RestoreFlag codes, classify
 * flags and types, convert search requests and ComplianceDirector objects to and from XML, read
 * the BULK_JOB_OPTION setting through the cache, and extract a user GUID. getRestoreFlags turns a
 * restore type plus context into a flag, and getRestoreType maps a flag back to a type. The
 * export-page and retry variants collapse onto their base type, while None and OnlyAddItemsToRS
 * map to no type. The XML helpers return null or an empty string instead of throwing, and log the
 * exception.
 */
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.search;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib.DM2Cache;
using System;
using System.Linq;
using XmlManagedMsg;

namespace com.pelvevel.biz.BulkJobOption
{
    /// <summary>
    /// Has only static members plus the nested RestoreFlag constants.
    /// </summary>
    public class Helper
    {

        #region enum

        /// <summary>
        /// Restore context enum
        /// </summary>
        public struct RestoreFlag
        {
            /// <summary>
            /// Plain int constants, so flags travel as ints, for example in compDir.restoreFlags.
            /// isValidRestoreFlags depends on the values 1 to 18 being contiguous, so a new flag
            /// above EXPORT_PAGE_PDF also needs that upper bound moved.
            /// </summary>
            public const int None = 0;
            public const int OnlyAddItemsToRS = 1;
            public const int PowerRestore = 2;
            public const int ZIP = 3;
            public const int PST = 4;
            public const int NSF = 5;
            public const int RESTORE_TO_INBOX = 6;
            public const int MULTI_FILE_DOWNLOAD = 7;
            public const int EXPORT_PAGE_ZIP = 8;
            public const int EXPORT_PAGE_PST = 9;
            public const int EXPORT_PAGE_NSF = 10;
            public const int RESTORE_TO_WEBSERVER = 11;
            public const int EXPORT_PAGE_RESTORE_TO_WEBSERVER = 12;
            public const int PST_TO_CUSTOM_LOCATION = 13;
            public const int RETRY_PST_TO_CUSTOM_LOCATION = 14;
            public const int SHAREPOINT_TO_CUSTOM_LOCATION = 15;
            public const int RETRY_SHAREPOINT_TO_CUSTOM_LOCATION = 16;
            public const int PDF = 17;
            public const int EXPORT_PAGE_PDF = 18;

        }

        #endregion


        #region static functions

        /// <summary>
        /// Get restore flags
        /// </summary>
        /// <param name="restoreType"></param>
        /// <param name="onlyAddItemstoRS"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static int getRestoreFlags(int restoreType, bool onlyAddItemstoRS, ERetrieveAllContext context = default(ERetrieveAllContext))
        {
            // Order matters: onlyAddItemstoRS wins over everything, and the EXPORT_ALL checks for
            // PDF, PST, ZIP and NSF come before the plain checks. For example, PST with EXPORT_ALL
            // gives EXPORT_PAGE_PST (9), while PST with the default context gives PST (4). An
            // unmatched type returns 0 (None).
            int returnFlags = 0;

            if (onlyAddItemstoRS)
            {
                returnFlags = RestoreFlag.OnlyAddItemsToRS;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PDF && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.EXPORT_PAGE_PDF;
            }

            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PST && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.EXPORT_PAGE_PST;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_ZIP && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.EXPORT_PAGE_ZIP;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_NSF && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.EXPORT_PAGE_NSF;
            }

            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_FILE)
            {
                returnFlags = RestoreFlag.PowerRestore;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PST)
            {
                returnFlags = RestoreFlag.PST;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_ZIP)
            {
                returnFlags = RestoreFlag.ZIP;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_NSF)
            {
                returnFlags = RestoreFlag.NSF;
            }
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_INBOX_OR_WEBSERVER)
            {
                returnFlags = RestoreFlag.RESTORE_TO_INBOX;
            }
            else if (restoreType == (int)BulkRestoreType.MULTI_FILE_DOWNLOAD)
            {
                returnFlags = RestoreFlag.MULTI_FILE_DOWNLOAD;
            }
            else if (restoreType == 13 && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.EXPORT_PAGE_RESTORE_TO_WEBSERVER;
            }
            else if (restoreType == 13)
            {
                returnFlags = RestoreFlag.RESTORE_TO_WEBSERVER;
            }

            else if (restoreType == 14 && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.RETRY_PST_TO_CUSTOM_LOCATION;
            }
            else if (restoreType == 14)
            {
                returnFlags = RestoreFlag.PST_TO_CUSTOM_LOCATION;
            }

            else if (restoreType == 15 && context == ERetrieveAllContext.EXPORT_ALL)
            {
                returnFlags = RestoreFlag.RETRY_SHAREPOINT_TO_CUSTOM_LOCATION;
            }
            else if (restoreType == 15)
            {
                returnFlags = RestoreFlag.SHAREPOINT_TO_CUSTOM_LOCATION;
            }
           
            else if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PDF)
            {
                returnFlags = RestoreFlag.PDF;
            }
           
            return returnFlags;
        }

        /// <summary>
        /// Check whether Add items to RS option required
        /// </summary>
        /// <param name="restoreFlag"></param>
        /// <returns>True if Add items to RS is set </returns>
        public static bool isAddItemsToRSEnabled(int restoreFlag)
        {
            // Only flag 1 counts; None and all restore flags return false.
            return RestoreFlag.OnlyAddItemsToRS == restoreFlag;
        }

        /// <summary>
        /// Check whether restore flags are valid
        /// </summary>
        /// <param name="restoreFlag"></param>
        /// <returns></returns>
        public static bool isValidRestoreFlags(int restoreFlag)
        {
            // Accepts 1 through 18: None (0) gives false, 18 gives true, and 19 gives false.
            return (restoreFlag >= RestoreFlag.OnlyAddItemsToRS
                && restoreFlag <= RestoreFlag.EXPORT_PAGE_PDF);
        }

        /// <summary>
        /// Get restore type from restore flag
        /// </summary>
        /// <param name="restoreFlag"></param>
        /// <returns></returns>
        public static int getRestoreType(int restoreFlag)
        {
            // Returns -1 for out-of-range flags and for OnlyAddItemsToRS. Context is lost on the
            // way back: getRestoreFlags(ZIP, false, EXPORT_ALL) gives 8, and getRestoreType(8)
            // gives the ZIP type.
            int restoreType = -1;

            if (isValidRestoreFlags(restoreFlag) == false
                || isAddItemsToRSEnabled(restoreFlag))
            {
                restoreType = -1;
            }

            else if (RestoreFlag.PowerRestore == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_FILE;
            }
            else if (RestoreFlag.ZIP == restoreFlag || RestoreFlag.EXPORT_PAGE_ZIP == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_ZIP;
            }
            else if (RestoreFlag.PST == restoreFlag || RestoreFlag.EXPORT_PAGE_PST == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_PST;
            }
            else if (RestoreFlag.NSF == restoreFlag || RestoreFlag.EXPORT_PAGE_NSF == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_NSF;
            }
          
            else if (RestoreFlag.RESTORE_TO_INBOX == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_INBOX_OR_WEBSERVER;
            }
            else if (RestoreFlag.MULTI_FILE_DOWNLOAD == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.MULTI_FILE_DOWNLOAD;
            }
            else if (RestoreFlag.PDF == restoreFlag || RestoreFlag.EXPORT_PAGE_PDF == restoreFlag)
            {
                restoreType = (int)BulkRestoreType.RESTORE_TYPE_PDF;
            }
          
            else if (RestoreFlag.EXPORT_PAGE_RESTORE_TO_WEBSERVER == restoreFlag || RestoreFlag.RESTORE_TO_WEBSERVER == restoreFlag)
            {
                // Raw numbers matching those tested in getRestoreFlags.
                restoreType = 13;
            }
            else if (RestoreFlag.PST_TO_CUSTOM_LOCATION == restoreFlag || RestoreFlag.RETRY_PST_TO_CUSTOM_LOCATION == restoreFlag)
            {
                restoreType = 14;
            }
            else if (RestoreFlag.SHAREPOINT_TO_CUSTOM_LOCATION == restoreFlag || RestoreFlag.RETRY_SHAREPOINT_TO_CUSTOM_LOCATION == restoreFlag)
            {
                restoreType = 15;
            }

            return restoreType;
        }

        /// <summary>
        /// Check whether the restore context requires download
        /// </summary>
        /// <param name="restoreFlag"></param>
        /// <returns></returns>
        public static bool isDownloadTypeEnabled(int restoreFlag)
        {
            // Takes a flag. EXPORT_PAGE_RESTORE_TO_WEBSERVER and the custom-location flags count,
            // but EXPORT_PAGE_ZIP, PST, NSF and PDF, MULTI_FILE_DOWNLOAD, PowerRestore and
            // RESTORE_TO_INBOX do not.
            return (RestoreFlag.ZIP == restoreFlag
                || RestoreFlag.PST == restoreFlag
                || RestoreFlag.NSF == restoreFlag
                || RestoreFlag.RESTORE_TO_WEBSERVER == restoreFlag
                || RestoreFlag.EXPORT_PAGE_RESTORE_TO_WEBSERVER == restoreFlag
                || RestoreFlag.PST_TO_CUSTOM_LOCATION == restoreFlag
                || RestoreFlag.RETRY_PST_TO_CUSTOM_LOCATION == restoreFlag
                || RestoreFlag.SHAREPOINT_TO_CUSTOM_LOCATION == restoreFlag
                || RestoreFlag.RETRY_SHAREPOINT_TO_CUSTOM_LOCATION == restoreFlag
                || RestoreFlag.PDF == restoreFlag);
        }

        /// <summary>
        /// Whether restore type 
        ///     - generates a single file eg, pst, zip, nsf
        ///     - is a Custom location restore type
        /// </summary>
        /// <param name="restoreType"></param>
        /// <returns>True depending on input</returns>
        public static bool isExportRestoreType(int restoreType)
        {
            // Takes a restore type, not a flag; whether a type is a custom-location type is
            // decided by RestoreUtilities.
            return (int)BulkRestoreType.RESTORE_TYPE_NSF == restoreType
                || (int)BulkRestoreType.RESTORE_TYPE_PST == restoreType
                || (int)BulkRestoreType.RESTORE_TYPE_ZIP == restoreType
                || (int)BulkRestoreType.RESTORE_TYPE_PDF == restoreType
                || RestoreUtilities.IsRestoreToCustomLocationCategory(restoreType);
        }

        /// <summary>
        /// Whether the restore requires a zipping phase
        /// </summary>
        /// <param name="restoreType"></param>
        /// <returns></returns>
        public static bool isZipPhaseRequired(int restoreType)
        {
            // Includes MULTI_FILE_DOWNLOAD, which isExportRestoreType leaves out, and leaves out
            // the custom-location types.
            return (int)BulkRestoreType.RESTORE_TYPE_ZIP == restoreType
                    || (int)BulkRestoreType.RESTORE_TYPE_PST == restoreType
                    || (int)BulkRestoreType.RESTORE_TYPE_NSF == restoreType
                    || (int)BulkRestoreType.MULTI_FILE_DOWNLOAD == restoreType
                    || (int)BulkRestoreType.RESTORE_TYPE_PDF == restoreType;
        }

        /// <summary>
        /// Whether the export context is from export all page
        /// </summary>
        /// <param name="restoreFlag"></param>
        /// <returns></returns>
        public static bool isExportPageContext(int restoreFlag)
        {
            // Matches the four EXPORT_PAGE_ file formats only; EXPORT_PAGE_RESTORE_TO_WEBSERVER
            // returns false.
            return RestoreFlag.EXPORT_PAGE_ZIP == restoreFlag
                || RestoreFlag.EXPORT_PAGE_PST == restoreFlag
                || RestoreFlag.EXPORT_PAGE_NSF == restoreFlag
                || RestoreFlag.EXPORT_PAGE_PDF == restoreFlag;
        }

        /// <summary>
        /// Parse search request in string and return CVSearchRequest object
        /// </summary>
        /// <param name="searchreq"></param>
        /// <returns></returns>
        public static CVSearchReq getSearchReq(string searchreq)
        {
            // Returns null for blank input, for a decode result that is not a CVSearchReq, or when
            // decoding throws; on failure the raw input is logged with the exception.
            CVSearchReq searchReq = null;
            string modName = "Helper:getSearchReq()";
            if (!String.IsNullOrWhiteSpace(searchreq))
            {
                try
                {
                    object oSearchReq = XMLDecoder.ReadXml(searchreq, new CVSearchReq());
                    if (oSearchReq != null && oSearchReq is CVSearchReq)
                    {
                        searchReq = oSearchReq as CVSearchReq;
                    }
                }
                catch (Exception e)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 1, "Input Search req : [{0}]", searchreq);
                    GlobalInitializer.getLogger().logException(modName, e);
                }
            }
            return searchReq;
        }

        /// <summary>
        /// Serialize CVSearchRequest object and return it as string
        /// </summary>
        /// <param name="searchreq"></param>
        /// <returns></returns>
        public static string getSearchReqStr(CVSearchReq searchreq)
        {
            string modName = "Helper:getSearchReq()";
            // Returns an empty string for null input or when encoding throws, so callers cannot
            // tell the two cases apart from the result.
            string reqStr = string.Empty;
            if (searchreq != null)
            {
                try
                {
                    reqStr = XMLEncoder.encode(searchreq);
                }
                catch (Exception e)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 1, "Input Search req : [{0}]", searchreq);
                    GlobalInitializer.getLogger().logException(modName, e);
                }
            }
            return reqStr;
        }


        /// <summary>
        /// Read dmSetting and return whether bulk job options are enabled 
        /// </summary>
        /// <returns></returns>
        public static bool isBulkOperAsJobFlagSet()
        {
            // Defaults to true. If the cached value is missing or not a bool, the setting is read
            // from dmSetting, and the resulting bool is written back to the cache.
            bool enabled = true;

            object cacheBool = CacheImpl.Get("BULK_JOB_OPTION");//Check in cache
            // A failed TryParse leaves enabled false, but that value is always replaced inside
            // this branch.
            if (cacheBool == null || !bool.TryParse(cacheBool.ToString(), out enabled))
            {
                //cache value is empty. Get from dmSetting

                object settingsBool = new dmSetting().GetSetting("BULK_JOB_OPTION");
                // Missing or unparsable setting values fall back to true, which undoes the false
                // that a failed TryParse leaves behind. For example, a setting of "False" yields
                // false, while a setting of "1" or no setting yields true.
                if (settingsBool == null || !bool.TryParse(settingsBool.ToString(), out enabled))
                {
                    GlobalInitializer.getLogger().DebugLvl("isBulkOperAsJobFlagSet", 1, "Failed to parse the setting value or setting value is empty. SettingValue [{0}]", settingsBool == null ? "Null" : settingsBool.ToString());
                    enabled = true;
                }

                GlobalInitializer.getLogger().DebugLvl("isBulkOperAsJobFlagSet", 2, "Enable bulk operation as job is set [{0}]", enabled);

                // Caches a bool, whose ToString gives "True" or "False", which TryParse accepts on
                // the next call.
                CacheImpl.Add("BULK_JOB_OPTION", enabled);//Add in to cache
            }
            return enabled;
        }

        public static ComplianceDirector getCompDireObj(string compDirStr)
        {
            // Same pattern as getSearchReq: returns null for blank input, a non-matching type or a
            // decode exception.
            ComplianceDirector compDir = null;
            string modName = "Helper:getCompDireObj()";
            if (!String.IsNullOrWhiteSpace(compDirStr))
            {
                try
                {
                    object oCompDir = XMLDecoder.ReadXml(compDirStr, new ComplianceDirector());
                    if (oCompDir != null && oCompDir is ComplianceDirector)
                    {
                        compDir = oCompDir as ComplianceDirector;
                    }
                }
                catch (Exception e)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 1, "Input Search req : [{0}]", compDirStr);
                    GlobalInitializer.getLogger().logException(modName, e);
                }
            }
            return compDir;
        }
        #endregion
        /// <summary>
        /// Get user GUID from User info
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string getUserGuid(UserInfo info)
        {
            // Returns an empty string when info is null or its userGuid is blank or whitespace, so
            // callers always receive a non-null string.
            return info != null && !String.IsNullOrWhiteSpace(info.userGuid)
                ? info.userGuid
                : string.Empty;
        }
    }
}
