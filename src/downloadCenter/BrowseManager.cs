/*
 * Provides shared static helpers for browsing and deleting packages in a download repository that
 * is reached by network path. To browse the repository, getServerCredential looks up the
 * repository's network path and builds a credential from its stored user and encoded password. The
 * requested subpath is then joined to that path and checked to stay beneath it.
 * attemptNetworkBrowse lists it, first without credentials and, if that throws, again over an
 * authenticated NetworkConnection. deletePackageLocation removes one package file, optionally
 * through such a connection, and turns each kind of failure into one of the class's error codes.
 * No state is kept between calls.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Net;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.downloadCenter
{
    /// <summary>
    /// Contains common methods used by AapBrowse and DownloadCenterBrowse
    /// </summary>
    public class BrowseManager
    {

        /// <summary>
        /// The package delete suffix.
        /// </summary>
        private static readonly string packageDeleteSuffix = "[#_DC_DELETE";

        /// <summary>
        /// Browse item type of a directory.
        /// </summary>
        private const ulong directoryItemType = 1;

        /// <summary>
        /// Browse item type of a file.
        /// </summary>
        private const ulong fileItemType = 0;

        /// <summary>
        /// Error codes placed in GenericResp.errorCode by deletePackageLocation; each catch there
        /// maps one kind of failure to one of these.
        /// </summary>
        private const int errorPackageDeleteFailed = 10081;
        private const int errorPackageNotFound = 10084;
        private const int errorPackageDeleteInsufficientRights = 10085;
        private const int errorPackageDeleteUnauthorized = 10086;
        
        /// <summary>
        /// Determines whether [is starting point] [the specified input path].
        /// </summary>
        /// <param name="inputPath">The input path.</param>
        /// <returns><c>true</c> if [is starting point] [the specified input path]; otherwise, <c>false</c>.</returns>
        public static bool isStartingPoint(String inputPath)
        {
            // Null is treated like empty, so a missing path counts as the starting point instead
            // of throwing on Trim.
            if (inputPath == null)
            {
                inputPath = String.Empty;
            }
            // Strips leading and trailing slashes and backslashes, so "/", "\" and "//" reduce to
            // empty and return true, while "/pkgs/" becomes "pkgs" and returns false.
            inputPath = inputPath.Trim('/', '\\');
            return String.IsNullOrWhiteSpace(inputPath);
        }

        /// <summary>
        /// Gets the server network path and credentail for a specified server id
        /// </summary>
        /// <param name="serverId">The package repository server id.</param>
        /// <param name="netPath">The net path.</param>
        /// <returns></returns>
        public static NetworkCredential getServerCredential(int serverId, ref string netPath)
        {
            // Starts as an empty credential, which is what callers get back when the repository
            // lookup returns null, reports an error, or has no network path.
            NetworkCredential credential = new NetworkCredential();
            //1. Get dc server network path and network credential based on serverId
            DM2WebDB.DownloadCenter.dbDCLookupEntity dbEntity = new DM2WebDB.DownloadCenter.dbDCLookupEntity();
            AppMsg.DCPackageRepository resp =  dbEntity.getPackageRepository(serverId);
            if (resp != null)
            {
                // A missing error detail and an error code of zero both count as success.
                if (resp.errorDetail == null || resp.errorDetail.errorCode == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("CVWebSvc::getServerCredential", 5, "Obtained repository information for id:{0}", new object[] { serverId });
                    
                    // netPath is written only on success, so on failure the caller's value is left
                    // as it was; on success it may still be set to null or empty.
                    netPath = resp.networkPath;
                    if (!String.IsNullOrEmpty(netPath))
                    {
                        // The password is passed still encoded; getNetworkCredential decrypts it
                        // and splits a domain prefix off the user name.
                        credential = getNetworkCredential(resp.domainAndUserName, resp.encodedPassword);
                        GlobalInitializer.getLogger().DebugLvl("CVWebSvc::getServerCredential", 3, "Completed processing repository repository details obtained from database.");
                    }
                    else
                        GlobalInitializer.getLogger().DebugLvl("CVWebSvc::getServerCredential", 1, "Unable to figure out network path and credentail for server: {0}", new object[] { serverId });
                }
            }        
            return credential;
        }

        /// <summary>
        /// Browses the network location and returns its folders and files
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static AppMsg.MachineBrowseResp attemptNetworkBrowse (string path)
        {      

            // Any exception from the directory or file listing escapes to the caller; the
            // repository browse method relies on that to retry with credentials.
            AppMsg.MachineBrowseResp resp = new AppMsg.MachineBrowseResp();
            resp.browseItems = new List<AppMsg.MachineBrowseItem>();

            GlobalInitializer.getLogger().DebugLvl("CVWebSvc::attemptNetworkBrowse", 1, "Attempting to browse network location");
            var dirs = DM2WebLib.CVDirectory.GetDirectories(path);
            var files = DM2WebLib.CVDirectory.GetFiles(path);

            foreach (string dir in dirs)
            {
                // Directories get type 1 and size 0, and their time is the last write time in UTC
                // converted to Unix time.
                resp.browseItems.Add(new AppMsg.MachineBrowseItem()
                {
                    fileType = directoryItemType,
                    utime = (ulong)DM2WebLib.Utilities.DateTimeToUnixTime(DM2WebLib.CVFile.GetLastWriteTimeUtc(dir)),
                    name = System.IO.Path.GetFileName(dir),
                    fileSize = 0
                });
            }

            foreach (string file in files)
            {
                // Files get type 0 and their length in bytes from FileInfo.
                resp.browseItems.Add(new AppMsg.MachineBrowseItem()
                {
                    name = System.IO.Path.GetFileName(file),
                    fileType = fileItemType,
                    fileSize = new FileInfo(file).Length,
                    utime = (ulong)DM2WebLib.Utilities.DateTimeToUnixTime(DM2WebLib.CVFile.GetLastWriteTimeUtc(file))
                });
            }
            if (resp.browseItems.Count > 0)
            {
                // Sorts by the swapped type key, so directories (key 0) come before files (key 1),
                // then by name with the default string comparer; for example, items b.txt, c
                // (dir), a (dir) come out as a, c, b.txt.
                resp.browseItems = resp.browseItems.OrderBy(c => getFileTypeForAkamaiBrowseSort(c.fileType)).ThenBy(c => c.name).Select(c => c).ToList();
            }
            return resp;
        }

        /// <summary>
        /// Determines whether the candidate path resolves to the base path or a location beneath it.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="candidatePath">The candidate path.</param>
        /// <returns></returns>
        private static bool isWithinBasePath(string basePath, string candidatePath)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Both paths are made absolute by Path.GetFullPath, which resolves ".." segments, and
            // trailing separators are trimmed so C:\pkgs\ and C:\pkgs compare equal; an empty
            // argument stands for the current directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(separators);
            string fullCandidate = Path.GetFullPath(string.IsNullOrEmpty(candidatePath) ? "." : candidatePath).TrimEnd(separators);
            // The candidate passes only if it equals the base or starts with the base plus a
            // separator, ignoring case. With base C:\pkgs, C:\pkgs\a\b passes, C:\pkgs2 fails
            // because the separator is required, and C:\pkgs\..\etc fails because it resolves to
            // C:\etc.
            return fullCandidate.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
                || fullCandidate.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get file type for akamai browse sort.
        /// Custom : since item types are directory = 1, file = 0. But we want browse folder first 
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        private static ulong getFileTypeForAkamaiBrowseSort(ulong fileType)
        {
            // Swaps the two known type values so directories (1) get the lower key 0 and sort
            // ahead of files; any other value is returned unchanged.
            if (fileType == directoryItemType)
            {
                return fileItemType;
            }
            else if(fileType == fileItemType)
            {
                return directoryItemType;
            }
            return fileType; 
        }

        /// <summary>
        /// Browses the akamai location.
        /// </summary>
        /// <param name="browsePath">The browse path.</param>
        /// <param name="serverId">The package repository server id.</param>
        /// <returns></returns>
        public static AppMsg.MachineBrowseResp browseAkamaiLocation(string browsePath, int serverId)
        {
            // Holds the repository's network path, later extended with the requested subpath; it
            // stays empty if the lookup fails.
            string origNetPath = string.Empty;
            // Stays null when any step throws, so a null return means the browse failed; the
            // details go only to the log.
            AppMsg.MachineBrowseResp resp = null; 
            
            DM2WebLib.UnManagedWrappers.NetworkConnection networkConnection = null;
            try
            {
                if (!String.IsNullOrEmpty(browsePath))
                {
                    // Removing leading separators keeps Path.Combine from treating the subpath as
                    // rooted, which would make it replace the repository path instead of being
                    // appended to it.
                    browsePath = browsePath.Trim(new Char[] { '/', '\\' });
                } 
                // The credential is fetched before any browse attempt so it is ready for the
                // retry; it may be empty.
                NetworkCredential netCredential = getServerCredential(serverId, ref origNetPath);
                //Append to server net path
                if (!String.IsNullOrEmpty(browsePath))
                {
                    string repositoryPath = origNetPath;
                    if (String.IsNullOrEmpty(repositoryPath))
                    {
                        // A subpath cannot be resolved without a repository root, so this ends in
                        // the outer catch and a null result.
                        throw new ArgumentException("Repository location is not available.");
                    }
                    origNetPath = System.IO.Path.Combine(origNetPath, browsePath);
                    // Rejects subpaths whose ".." segments climb out of the repository; the
                    // exception is logged by the outer catch and null is returned.
                    if (!isWithinBasePath(repositoryPath, origNetPath))
                    {
                        throw new ArgumentException("Browse path is outside the repository location.");
                    }
                }
                try
                {                   
                    // The first attempt uses the process's own identity, with no explicit
                    // connection.
                    resp = attemptNetworkBrowse(origNetPath);                   
                }
                catch
                {
                    GlobalInitializer.getLogger().DebugLvl("CVWebSvc::browseAkamaiLocation", 1, "Anonymous acccess failed. Will try to connect using available creds and try again.");
                    // The connection is opened with the repository credential before the second
                    // listing and kept open until the finally block; if this retry also throws,
                    // the outer catch logs it and null is returned.
                    networkConnection = new DM2WebLib.UnManagedWrappers.NetworkConnection(origNetPath, netCredential);
                    resp = attemptNetworkBrowse(origNetPath);                
                }
                GlobalInitializer.getLogger().DebugLvl("CVWebSvc::browseAkamaiLocation", 1, "Number of results: {0}", new object[] { ((resp == null || resp.browseItems == null) ? 0 :resp.browseItems.Count)});
                
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl("CVWebSvc::browseAkamaiLocation", 1, "Exception:" + e.ToString());
            }
            finally
            {
                // A connection exists only when the retry path ran; it is released here after
                // success and after failure.
                if (networkConnection != null)
                {
                    networkConnection.Dispose();
                }
            }
            return resp;
        }

        /// <summary>
        /// Deletes a package from akamai or from the global temp location.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        /// <param name="isNwkLocation">if set to <c>true</c> [is nwk location].</param>
        /// <param name="location">The location.</param>
        /// <param name="user">The user.</param>
        /// <param name="pwd">The password.</param>
        /// <returns></returns>
        internal static AppMsg.GenericResp deletePackageLocation(int packageId, bool isNwkLocation, string location, string user, string pwd)
        {
            // Stays null on success; a response object is created only when an error code was set.
            AppMsg.GenericResp genericResponse = null;
            NetworkCredential networkCredential = null;
            DM2WebLib.UnManagedWrappers.NetworkConnection networkConnection = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                if (isNwkLocation)
                {
                    // For network locations the stored password is decrypted and a connection is
                    // opened to the directory that holds the package file.
                    networkCredential = new NetworkCredential(user, string.IsNullOrEmpty(pwd) ? string.Empty : DM2WebLib.dmConf.GetDecryptedPassword(pwd));
                    networkConnection = new DM2WebLib.UnManagedWrappers.NetworkConnection(System.IO.Path.GetDirectoryName(location), networkCredential);
                }
               
                FileInfo file = new FileInfo(location);
                // A missing file is reported as not found without throwing, using the same code as
                // the not-found catches.
                if (file.Exists)
                {
                    file.Delete();
                }else
                {
                    errorCode = errorPackageNotFound;
                    errorMessage = string.Format("Package location:[{0}] not found for packageId:[{1}]", location, packageId);
                    GlobalInitializer.getLogger().DebugLvl("BrowseManager::deletePackageLocation", 1, errorMessage);
                }
            }
            catch (System.Security.SecurityException secuEx)
            {
                // Each catch maps one exception kind to a code and message; the specific types
                // come before the general Exception so they are matched first.
                errorCode = errorPackageDeleteInsufficientRights;
                errorMessage = string.Format("User:[{0}] has insufficient rights to delete file:[{1}] for packageId:[{2}]", user, location, packageId );
                GlobalInitializer.getLogger().logException("BrowseManager::deletePackageLocation", secuEx);
            }
            catch (System.UnauthorizedAccessException accessEx)
            {
                errorCode = errorPackageDeleteUnauthorized;
                errorMessage = string.Format("User:[{0}] unauthorized access to delete:[{1}] for packageId:[{2}]", user, location, packageId) ;
                GlobalInitializer.getLogger().logException("BrowseManager::deletePackageLocation", accessEx);
            }//For file
            catch (FileNotFoundException nfe)
            {
                errorCode = errorPackageNotFound;
                errorMessage = string.Format("Package location:[{0}] not found for packageId:[{1}]", location, packageId);
                GlobalInitializer.getLogger().logException("BrowseManager::deletePackageLocation", nfe);
            }
            //For directory
            catch (DirectoryNotFoundException nfe)
            {
                errorCode = errorPackageNotFound;
                errorMessage = string.Format("Package location:[{0}] not found for packageId:[{1}]", location, packageId);
                GlobalInitializer.getLogger().logException("BrowseManager::deletePackageLocation", nfe);
            }
            catch (Exception ex)
            {
                // Any other exception, including a failure while opening the network connection,
                // is reported as a generic delete failure.
                errorCode = errorPackageDeleteFailed;
                errorMessage = string.Format("Package delete failed for packageId:[{0}]", packageId);
                GlobalInitializer.getLogger().logException("BrowseManager::deletePackageLocation", ex);
            }
            finally
            {
                // Runs on every path: the connection is released first, then the response is built
                // from whatever code the try or a catch set.
                if (networkConnection != null)
                {
                    networkConnection.Dispose();
                }

                //Check for errors
                if (errorCode != 0)
                {
                    genericResponse = new AppMsg.GenericResp();
                    genericResponse.errorCode = errorCode;
                    genericResponse.errorMessage = errorMessage;                    
                }
                
            }
            return genericResponse;
        }

        /// <summary>
        /// Gets client side credential.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="pwd">The password.</param>
        /// <returns></returns>
        public static NetworkCredential getNetworkCredential(string user, string pwd)
        {
            // Null or empty inputs give empty strings rather than nulls, so the split below always
            // works on a string.
            NetworkCredential networkCredential = new NetworkCredential();
            networkCredential.Password = string.IsNullOrEmpty(pwd) ? String.Empty : DM2WebLib.dmConf.GetDecryptedPassword(pwd);
            networkCredential.UserName = string.IsNullOrEmpty(user) ? string.Empty :  user;

            // DOMAIN\alice becomes Domain DOMAIN and UserName alice; with more backslashes, as in
            // a\b\c, only the first two parts are kept, and a name with no backslash gets an empty
            // domain.
            var split = networkCredential.UserName.Split('\\');
            if (split != null && split.Length > 1)
            {
                networkCredential.Domain = split[0];
                networkCredential.UserName = split[1];
            }
            else
                networkCredential.Domain = String.Empty;
            return networkCredential;
        }

        ///<summary>
        /// Gets the delete package temporary location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        private static string getDeletePackageTempLocation(string location)
        {
            // The candidate name stays in the original's directory and is built as file stem, then
            // suffix, then the original extension, so for pkg.zip the suffix goes before .zip.
            string suffix = packageDeleteSuffix;
            int i = 1;
            string tempLocation = string.Empty;
            // Loops while the candidate exists, and each pass appends a counter to the already
            // extended suffix, so the tries run suffix, suffix(1), suffix(1)(2), and so on until a
            // free name is found.
            while (File.Exists(tempLocation = Path.Combine(Path.GetDirectoryName(location), string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(location), suffix, Path.GetExtension(location)))))
            {
                suffix = string.Format("{0}({1})", suffix, i);
                i++;
            }

            return tempLocation;
        }
    }
}
