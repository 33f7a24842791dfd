/*
 * Lists what a Windows UNC path holds after connecting to it with the given credentials. A bare
 * host path such as \\server yields that host's file-system shares, and a longer path yields its
 * immediate subfolders. The result is a tuple of the browse response and an error object. The
 * error code is zero on success; on any failure it is set to a generic code with the exception
 * message, and the response may be null. Any connection that was opened is disposed before
 * returning.
 */
using System;
using System.Linq;

namespace com.pelvevel.biz.downloadCenter
{

    /// <summary>
    /// Browses UNC paths on Windows
    /// </summary>
    public class BrowseUNCWINImpl : IBrowseUNC
    {
        #region Private variables

        private DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
        private const char SEPARATOR = '\\';
        /// <summary>
        /// The single error code reported for every failure in BrowseUNC, whatever its cause.
        /// </summary>
        private const int errorGeneric = 15101;

        #endregion

        #region Public methods
        /// <summary>
        /// Only handle share on WIN OS for now
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="isPasswordEncrypted"></param>
        /// <returns></returns>
        public Tuple<AppMsg.MachineBrowseResp, DM2ContentIndexingMsg.Error> BrowseUNC(string remotePath, string  username, string password, bool isPasswordEncrypted)
        {
            var fcn = "BrowseUNCImpl:BrowseUNC";
            AppMsg.MachineBrowseResp response = null;
            DM2WebLib.UnManagedWrappers.NetworkConnection networkConnection = null;
            var error = new DM2ContentIndexingMsg.Error { errorCode = 0 };

            try
            {
                logger.DebugLvl(fcn, 10, "Start browsing this: [" + remotePath + "]");

                // A path and a user name are both required; a missing one is reported through the
                // same generic error as any other failure.
                if (string.IsNullOrEmpty(remotePath) || string.IsNullOrEmpty(username))
                {
                    throw new Exception("Invalid path: [" + remotePath + "] or username: [" + username + "]");
                }

                logger.DebugLvl(fcn, 10, "Connecting to this remote resource: [" + remotePath + "] with this username: [" + username + "]");

                bool isConnected;
                string errorMessageForOption0Flow;

                // Connects to the share with the supplied credentials; isPasswordEncrypted is
                // passed through unchanged.
                networkConnection = global::pelvevel.utils.WebUtilities.MakeConnectionToSharedFolder(remotePath, username, password, isPasswordEncrypted, out isConnected, out errorMessageForOption0Flow);

                // Fails only when there is neither a connected flag nor a connection object, so
                // either one alone lets the browse go ahead; the helper's message becomes the
                // error text.
                if (!isConnected && networkConnection == null)
                {
                    throw new Exception(errorMessageForOption0Flow);
                }

                // Splits on backslash only and drops empty parts, so \\server gives [server] and
                // \\server\share\dir gives [server, share, dir].
                string[] pathInfos = remotePath.Split(new[] { SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);

                if (pathInfos == null || pathInfos.Length == 0)
                {
                    throw new Exception("Invalid path: [" + remotePath + "]");
                }

                // A single part means only a host was named, so its shares are listed instead of
                // folders.
                if (pathInfos != null && pathInfos.Length == 1)
                {
                    // trying to browse all shared folder from this host
                    var host = pathInfos[0];

                    logger.DebugLvl(fcn, 10, "Start browsing all shared folders from this host: [" + host + "]");

                    var shareCollection = ShareCollection.GetShares(host);

                    if (shareCollection == null || shareCollection.Count == 0)
                    {
                        throw new Exception("No shared resource found from this server: [" + host + "]");
                    }

                    response = new AppMsg.MachineBrowseResp
                    {
                        path = host,
                        browseItems = new System.Collections.Generic.List<AppMsg.MachineBrowseItem>()
                    };

                    foreach (Share shareName in shareCollection)
                    {
                        // Only shares flagged as default file-system shares are returned; other
                        // kinds of share are skipped.
                        if (shareName.IsDefaultFileSystem)
                        {
                            logger.DebugLvl(fcn, 10, "Found this share: [" + shareName.NetName + "] from this host: [" + host + "]");

                            // fullPath is rebuilt from two backslashes, the host and the share
                            // name, for example \\server\docs, so it can be browsed in a later
                            // call.
                            response.browseItems.Add(new AppMsg.MachineBrowseItem
                            {
                                name = shareName.NetName,
                                fullPath = System.IO.Path.Combine(new string(SEPARATOR, 2) + host, shareName.NetName)
                            });
                        }
                    }
                }
                else
                {
                    // browse the path
                    logger.DebugLvl(fcn, 10, "Start browsing all subfolders from this path: [" + remotePath + "]");

                    // Only directories are listed here, each named by its last path segment; a
                    // null listing leaves browseItems null.
                    response = new AppMsg.MachineBrowseResp
                    {
                        path = remotePath,
                        browseItems = DM2WebLib.CVDirectory.GetDirectories(remotePath)?.Select(t => new AppMsg.MachineBrowseItem { name = GetLeafFolderName(t), fullPath = t }).ToList()
                    };
                }

                // Sorts by name with string.Compare, which is culture-sensitive; the null checks
                // cover a null listing from the folder branch.
                response?.browseItems?.Sort((element1, element2) => string.Compare(element1.name, element2.name));
            }
            catch (Exception e)
            {
                logger.logException(fcn, e);
                error.errorCode = errorGeneric;
                error.errLogMessage = e.Message;
            }
            finally
            {
                networkConnection?.Dispose();
            }

            return new Tuple<AppMsg.MachineBrowseResp, DM2ContentIndexingMsg.Error>(response, error);
        }
        
        private string GetLeafFolderName(string fullpath)
        {
            var delimiters = new[] { SEPARATOR };
            // Returns the last non-empty backslash-separated part, so \\server\share\dir\ gives
            // dir; a null path gives null.
            var splits = fullpath?.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            return splits?[splits.Length - 1];
        }
        #endregion
    }
}
