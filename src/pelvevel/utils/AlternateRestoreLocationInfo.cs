/*
 * Reads the alternate restore location, user name and encrypted password from admin preferences,
 * and makes sure a network connection to that location's share is open before use.
 * EnsureRestoreLocationConnection is the entry point: it validates an optional override path and
 * the stored credentials, then calls InitializeAlternateUncConnection. That method takes a fresh
 * LocationInfo snapshot and reduces the path to its \\server\share base. It then serializes on a
 * per-base lock held in DM2Cache and either reuses or opens a NetworkConnection cached under the
 * full location. Both the lock objects and the open connections live in DM2Cache, so every caller
 * going through that cache shares them.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.UnManagedWrappers;

namespace pelvevel.utils
{
    class AlternateRestoreLocationInfo
    {
        /// <summary>
        /// Guards building LocationInfo snapshots; NetworkMapperLock below guards only the creation
        /// of per-base-location lock objects.
        /// </summary>
        private static object GetDataLock = new object();
        private static object NetworkMapperLock = new object();

        // access object to connect to a base location. So any attempt to connect will be synchronized.
        // The monitor is shared by all instances of the class.
        private static object GetLockForBaseLocation(string baseLocation)
        {
            // Double-checked creation. A cache hit returns at once without locking. On a miss, the
            // cache is read again under NetworkMapperLock, so two threads racing for the same base
            // location end up with the same object.
            object _networkConnectionLock = null;
            //network connection key
            String NetConnLockKey = string.Format("LockForConnectingTo_{0}", baseLocation);
            //get existing connection
            _networkConnectionLock = DM2WebLib.DM2Cache.CacheImpl.Get(NetConnLockKey);
            //if null then create new one, should be synchronized as objects are shared.
            if (_networkConnectionLock == null)
            {
                lock (NetworkMapperLock)
                {
                    _networkConnectionLock = DM2WebLib.DM2Cache.CacheImpl.Get(NetConnLockKey);
                    if (_networkConnectionLock == null)
                    {
                        DM2WebLib.DM2Cache.CacheImpl.Add(NetConnLockKey, _networkConnectionLock = new object());
                    }
                }
            }
            return _networkConnectionLock;
        }

        /// <summary>
        /// An empty overridePath means the registered location is used. Returns true without
        /// connecting when that location is not UNC, and true when a connection is already cached
        /// or a new one opens. Returns false after three failed attempts; unexpected exceptions are
        /// logged and rethrown.
        /// </summary>
        public static bool InitializeAlternateUncConnection(string overridePath = "")
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            string FIL = "WebUtilities:InitializeAlternateUncConnection";
            bool connectionResult = false;
            int retry = 0;
            NetworkConnection conn = null;
            try
            {
                // Read once; the retry loop below reuses this same snapshot.
                AlternateRestoreLocationInfo restoreLocInfo = LocationInfo;
                //no need to validate if override path is used as it has been validated already
                bool isUsingOverridePath = !string.IsNullOrEmpty(overridePath);
                if (!isUsingOverridePath && !restoreLocInfo.isUnc)
                {
                    connectionResult = true;
                    logger.DebugLvl(FIL, 2, "Registered location for export to web server is not UNC: [{0}]", restoreLocInfo.location);
                }
                else
                {
                    String baseLocation;
                    // The cache key uses the full path, while the lock and the connection use the
                    // base share. Two folders on one share therefore wait on the same lock, but
                    // each gets its own cache entry and connection.
                    String loc = isUsingOverridePath ? overridePath : restoreLocInfo.Location;
                    String NetConnKey = String.Format("ConnectionForLocation_{0}", loc);
                    baseLocation = GetNetworkBaseLocation(loc);
                    //Access object to connect to a base location, any connection to a base location
                    //will be synchronized on this thread specific object.
                    lock (GetLockForBaseLocation(baseLocation))
                    {
                        //Recheck condition after acquiring lock for base location to avoid another thread 
                        //going through the above validation process. This is so important as ManualBackgroundMonitorJob
                        //running within the process can initiate connections
                        if (DM2WebLib.DM2Cache.CacheImpl.Get(NetConnKey) != null)
                        {
                            logger.DebugLvl(FIL, 2, "There is already a connection to alternate restore cache location: [{0}].", baseLocation);
                            connectionResult = true;
                        }
                        else
                        {
                            // Bug 46887 - Export to Web server fails when password is changed
                            do
                            {
                                // The loop makes at most three passes. A successful open breaks
                                // out before the sleep; otherwise each pass sleeps 5 seconds and
                                // increments retry, stopping at 3. Three failures therefore cost
                                // about 15 seconds and log Retry 3, while a first-try success logs
                                // Retry 0.
                                if (!String.IsNullOrEmpty(restoreLocInfo.PasswordDecrypted) && !String.IsNullOrWhiteSpace(restoreLocInfo.UserName))
                                {
                                    logger.DebugLvl(FIL, 1, "Opening connection to location: [{0}]", baseLocation);
                                    try
                                    {
                                        conn = new NetworkConnection(baseLocation, new NetworkCredential(restoreLocInfo.UserName, restoreLocInfo.PasswordDecrypted));
                                        // Cached without expiration so later calls find it under
                                        // NetConnKey. connectionResult is set only after the cache
                                        // add succeeds.
                                        DM2WebLib.DM2Cache.CacheImpl.AddWithNoExpiration(NetConnKey, conn);
                                        connectionResult = true;
                                        break;
                                    }
                                    catch (Exception uncEx)
                                    {
                                        logger.DebugLvl(FIL, 5, uncEx.Message);
                                        connectionResult = false;
                                    }
                                }
                                else
                                {
                                    // Missing credentials: the cached preference entry for
                                    // whichever value is empty is removed, and no connection is
                                    // attempted on this pass.
                                    if (String.IsNullOrEmpty(restoreLocInfo.PasswordDecrypted))
                                    {
                                        //Bug 47150 - Cache not cleared so error still displayed 
                                        DM2WebLib.DM2Cache.CacheImpl.Remove(dmAdminPref.getCacheKey(EDMUserPreference.ALTERNATE_RESTORE_PASSWORD.ToString()));
                                    }
                                    if (String.IsNullOrWhiteSpace(restoreLocInfo.UserName))
                                    {
                                        DM2WebLib.DM2Cache.CacheImpl.Remove(dmAdminPref.getCacheKey(EDMUserPreference.ALTERNATE_RESTORE_USERNAME.ToString()));
                                    }

                                    logger.DebugLvl(FIL, 1, "Found invalid user name, password registered in database. Going to retry...");
                                }
                                Thread.Sleep(5000);
                            }
                            while (!connectionResult && (++retry < 3));

                            logger.DebugLvl(FIL, 1, "Restore location connection acquisition result [{0}]. Location: [{1}], Username: [{2}], Retry: [{3}]",
                                connectionResult, loc, restoreLocInfo.UserName, retry);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl(FIL, 1, e.Message);
                // Logs and rethrows, so callers still see the original exception type.
                throw e;
            }
            return connectionResult;
        }
        /// <summary>
        /// Recomputed each time Location is set, so isUnc always matches the current path.
        /// </summary>
        private bool isUNC;
        private String location;
        private String encryptedPassword;
        private String passwordDecrypted;

        public AlternateRestoreLocationInfo()
        {
        }

        public String Location
        {
            get { return location; }
            set 
            { 
                location = value;
                isUNC = WebUtilities.CheckUncPath(location);
            }
        }

        /// <summary>
        /// Keeps only the first four backslash-separated parts. For \\filer\share\dir the parts are
        /// "", "", filer, share and dir, so the result is \\filer\share. The path \\filer alone has
        /// three parts, so an error is logged and the input is returned unchanged. A null path
        /// throws from Split.
        /// </summary>
        public static String GetNetworkBaseLocation(String networkPath)
        {
            string rootUncPath = String.Empty;
            String[] uncLocComponents = networkPath.Split('\\');
            // We need to split the uncComponents for further processing to get the base path to creds
            // We need the first four components for that 
            if (uncLocComponents.Length >= 4)
            {
                string[] tmp = {uncLocComponents[0],  // Blank
                                uncLocComponents[1],  // Blank
                                uncLocComponents[2],  // Filer Name
                                uncLocComponents[3]}; // Share Name

                rootUncPath = String.Join("\\", tmp);
            }
            else
            {
                GlobalInitializer.getLogger().Error("GetNetworkBaseLocation", "Make sure the path is not the root of an UNC filer. Good example: \\\\myfiler\\myfolder where as bad example: \\\\myfiler");
                rootUncPath = networkPath;
            }
            return rootUncPath;
        }

        /// <summary>
        /// Decrypts on every assignment and keeps the plain text. PasswordDecrypted has no setter,
        /// so this is the only way to fill it. EnsureRestoreLocationConnection treats an empty
        /// decrypted value as a decryption failure.
        /// </summary>
        public String EncryptedPassword { get { return encryptedPassword; } 
            set { encryptedPassword = value;
            passwordDecrypted = dmConf.GetDecryptedPassword(value);
            } 
        }

        public String PasswordDecrypted
        {
            get { return passwordDecrypted; }
        }

        public String UserName { get; set; }
        public bool isUnc { get { return isUNC; } }
        /// <summary>
        /// Builds a new snapshot on every read, with three preference lookups under GetDataLock;
        /// nothing is kept on the class between reads.
        /// </summary>
        public static AlternateRestoreLocationInfo LocationInfo
        {
            get
            {
                lock (GetDataLock)
                {
                    AlternateRestoreLocationInfo locationInfo = new AlternateRestoreLocationInfo()
                        {
                            UserName = (string)new DM2WebDB.dmAdminPref().GetPreference(EDMUserPreference.ALTERNATE_RESTORE_USERNAME.ToString()),
                            Location = (string)new DM2WebDB.dmAdminPref().GetPreference(EDMUserPreference.ALTERNATE_RESTORE_LOCATION.ToString()),
                            EncryptedPassword = (string)new DM2WebDB.dmAdminPref().GetPreference(EDMUserPreference.ALTERNATE_RESTORE_PASSWORD.ToString())
                        };
                    return locationInfo;
                }
            }
        }

        /// <summary>
        /// Throws a specific exception for each failure instead of returning false: a non-UNC
        /// override path, a missing user name or encrypted password, an undecryptable password, a
        /// failed connection, or an empty registered location. Returns true on success.
        /// </summary>
        public static bool EnsureRestoreLocationConnection(AlternateRestoreLocationInfo locationInfo, String overridePath)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            bool result = false;
            String error = null;
            try
            {
                // An override path must itself be UNC. When one is present, the credential checks
                // and connection below run even if the registered location is local.
                if (!String.IsNullOrEmpty(overridePath) && !WebUtilities.CheckUncPath(overridePath))
                {
                    error = String.Format("Only UNC location is allowed to as override location for export to web server operation. Input [{0}] is invalid", overridePath);
                    logger.Error("AlternateRestoreLocationInfo:EnsureRestoreLocationConnection", error);
                    throw new com.pelvevel.biz.restore.InvalidDestinationPathException(error);
                }
                // Credential checks run when the registered location is UNC or an override path
                // (already validated as UNC) is supplied.
                if (locationInfo.isUNC || !String.IsNullOrEmpty(overridePath))
                {
                    // Both stored values must be non-empty. A non-empty encrypted password that
                    // decrypts to empty is reported as an incorrect credential rather than a
                    // missing one.
                    if (!String.IsNullOrEmpty(locationInfo.UserName) && !String.IsNullOrEmpty(locationInfo.EncryptedPassword))
                    {
                        if (String.IsNullOrEmpty(locationInfo.PasswordDecrypted))
                        {
                            error = String.Format("Unable to decrypt password saved using preference {0}", EDMUserPreference.ALTERNATE_RESTORE_PASSWORD.ToString());
                            throw new com.pelvevel.biz.restore.IncorrectRestoreCredentialException(error);
                        }
                    }
                    else
                    {
                        error = String.Format("Both user name and password must be set using follwing preferences: [{0}], [{1}]", EDMUserPreference.ALTERNATE_RESTORE_USERNAME.ToString(), EDMUserPreference.ALTERNATE_RESTORE_PASSWORD.ToString());
                        throw new com.pelvevel.biz.restore.MissingRestoreCredentialException(error);

                    }
                    logger.DebugLvl("AlternateRestoreLocationInfo:EnsureRestoreLocationConnection", 2, "Ensuring UNC Connection..");
                    // This call reads LocationInfo again itself rather than using the locationInfo
                    // argument.
                    result = AlternateRestoreLocationInfo.InitializeAlternateUncConnection(overridePath);
                    if (!result)
                    {
                        if (!String.IsNullOrEmpty(overridePath))
                        {
                            error = String.Format("Initializing UNC connection to input path [{0}] failed.", overridePath);
                        }
                        else
                        {
                            error = "Initializing UNC connection with specified credentials in DMSetting failed";
                        }
                        throw new com.pelvevel.biz.restore.RestoreLocationConnectException(error);
                    }
                }
                else
                {
                    // Local registered location and no override: there is nothing to connect, so
                    // success only requires the location to be set.
                    if (!String.IsNullOrEmpty(locationInfo.Location))
                    {
                        //When use from input, location is provided in the input, the registered one is only used as fallback. So 
                        //check for empty location as base-line check but make sure force override path is validated not to be a UNC path.
                        GlobalInitializer.getLogger().DebugLvl("AlternateRestoreLocationInfo:EnsureRestoreLocationConnection", 3,
                            "Path not overridden from input. Returning success for registered location: [{0}]", locationInfo.Location);
                        result = true;
                    }
                    else
                    {
                        error = String.Format("Preference {0} does not have value configured.", EDMUserPreference.ALTERNATE_RESTORE_LOCATION.ToString());
                        throw new com.pelvevel.biz.restore.InvalidDestinationPathException(error);
                    }
                }
            }
            finally
            {
                // Runs on every exit. Any error text set above is logged before the exception
                // leaves, while exceptions from deeper calls pass through without it.
                if (!String.IsNullOrEmpty(error))
                {
                    logger.Error("AlternateRestoreLocationInfo:EnsureRestoreLocationConnection", error);
                }
            }
            return result;
        }

    }
}
