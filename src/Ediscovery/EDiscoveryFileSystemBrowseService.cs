/*
 * Browses file-system clients for eDiscovery, either through a share path or through the client's
 * own folders. For a non-Windows client, BrowseUNC strips the colon from an NFS interface path,
 * runs the local browse and puts the colon back into each result. For Windows it decodes the
 * password and calls a UNC browser. BrowseLocalDetail lists folders through a NAS browse request
 * or the BrowseFSClient event, and stores the response and error in browseLocal under
 * lockLocalBrowse. BrowseLocal and BrowseALL read that tuple back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using com.pelvevel.biz.downloadCenter;
using com.pelvevel.biz.security;
using com.pelvevel.biz.utilities;
using pelvevel.utils;
using AppMsg;
using CVManagedLoggerStandard;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using NASMsg;
using databrowseDataContract;
using System.IO;
using System.Collections.Specialized;

namespace com.pelvevel.biz.Ediscovery
{
    internal class EDiscoveryFileSystemBrowseService : EDiscoveryBaseBrowseService
    {
        /// <summary>
        /// Latest BrowseLocalDetail result as items plus error; it is only written and read under
        /// lockLocalBrowse.
        /// </summary>
        private Tuple<MachineBrowseResp, Error> browseLocal;
        /// <summary>
        /// Interface name taken from an NFS share path by BrowseUNC and passed with each
        /// BrowseFSClient event; only the NFS branch sets it.
        /// </summary>
        private string _interfacePath = string.Empty;
        /// <summary>
        /// Set by BrowseUNC and passed with each BrowseFSClient event, so a UNC browse shapes the
        /// local browse that follows it.
        /// </summary>
        private bool _isNasShareBrowse = false;

        public EDiscoveryFileSystemBrowseService(CvEntitiesMsg.UserEntity currentLoggedInUser, int localeId)
            : base(currentLoggedInUser, localeId)
        {
            // The service works with the backed-up file application type list.
            applicationTypeIds = DM2WebLib.Utilities.BackedupFilesAppTypeList.ToList();
        }

        protected override EDiscoveryBrowseResp BrowseUNC()
        {
            var resp = new EDiscoveryBrowseResp();

            // Reset on each call; a client id of zero or below, or a failed OS lookup, keeps the
            // Windows share branch.
            _isNasShareBrowse = false;
            if (browseReq.browseItem.clientID > 0)
            {
                Tuple<int, bool> OsID_isWindows = new dmClient().GetSimOsId(browseReq.browseItem.clientID);
                if (OsID_isWindows != null)
                {
                    _isNasShareBrowse = !OsID_isWindows.Item2;
                }
            }

            if (_isNasShareBrowse)
            {
                // nas share browse
                if (string.IsNullOrEmpty(browseReq.browseItem.path))
                {
                    throw new Exception("Path is empty");
                }

                logger.DebugLvl("EDiscoveryFileSystemBrowseService::BrowseUNC", 5, "Start browsing NFS", new object[0]);

                // Example: "ifc0:/vol/data" splits on slashes to "ifc0:", then on colons to
                // "ifc0".
                _interfacePath = browseReq.browseItem.path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];

                // the frontend will return the path include the ":" such as "ifc0:/"
                // this is only for NFS share, will not impact Windows browse
                string retrivePath = string.Format("{0}{1}", _interfacePath, ':');
                if (browseReq.browseItem.path.StartsWith(retrivePath))
                {
                    // Example: "ifc0:/vol/data" becomes "ifc0/vol/data", the form the local browse
                    // works with.
                    browseReq.browseItem.path = _interfacePath + browseReq.browseItem.path.Substring(retrivePath.Length);
                }

                // The BrowseFSClient event raised by the local browse carries the NAS flag and
                // interface name set above.
                resp = BrowseLocal();
                if (resp?.itemDetail?.fsLocal?.browseItems?.Count > 0)
                {
                    // Puts the colon back: a full path "ifc0/vol/data/a" becomes
                    // "ifc0:/vol/data/a", matching the form the caller sent.
                    resp.itemDetail.fsLocal.browseItems.ForEach(p => p.fullPath = string.Format("{0}{1}{2}", _interfacePath, ':', p.fullPath.Substring(_interfacePath.Length)));
                }
            }
            else
            {
                // windows share browse
                if (string.IsNullOrEmpty(browseReq.browseItem.user?.userName))
                {
                    throw new EDiscoveryCreationException(1001, "Username is empty");
                }

                if (string.IsNullOrEmpty(browseReq.browseItem.path))
                {
                    throw new EDiscoveryCreationException(1001, "Path is empty");
                }

                string password = string.Empty;

                try
                {
                    // The password arrives as bytes; they are read as UTF-8 text and then
                    // Base64-decoded, and any failure is reported as code 1001.
                    password = browseReq.browseItem.user?.password?.Count() > 0 ? dmConf.DecodeBase64(System.Text.Encoding.UTF8.GetString(browseReq.browseItem.user?.password)) : string.Empty;
                }
                catch (Exception e)
                {
                    logger.logException("EDiscoveryBrowseService:BrowseUNC", e);
                    throw new EDiscoveryCreationException(1001, "Password is invalid");
                }
                
                // No auto mount for browse FS, but no need to modify url as for windows proxy client, machinename and pass(empty password) are provided
                var browseresp = GetBrowseUNCInstance().BrowseUNC(browseReq.browseItem.path,
                                               browseReq.browseItem.user?.userName, password, false);

                // The UNC browser's items and error go to the caller unchanged; this branch never
                // runs the local browse.
                resp = new EDiscoveryBrowseResp { itemDetail = new EDiscoveryBrowseDetaiInfo { fsLocal = browseresp.Item1 }, error = browseresp.Item2 };
            }

            return resp;
        }

        protected override EDiscoveryBrowseResp BrowseALL()
        {
            var resp = new EDiscoveryBrowseResp { itemDetail = new EDiscoveryBrowseDetaiInfo() };
            if (browseReq.browseItem.clientID <= 0)
            {
                throw new EDiscoveryCreationException(1001, string.Format("Invalid clientId received: [{0}]", browseReq.browseItem.clientID));
            }

            // After ProcessParallelBrowse returns, the tuple is read under the same lock
            // BrowseLocalDetail uses to store it.
            ProcessParallelBrowse(resp);
            lock (lockLocalBrowse)
            {
                if (browseLocal == null)
                {
                    // A missing local result fails the whole call with 1013, whereas BrowseLocal
                    // reports the same case inside the response.
                    throw new EDiscoveryCreationException(1013, string.Format("Unable to browse local content of this client: [{0}]", browseReq.browseItem.clientID));
                }

                resp.itemDetail.fsLocal = browseLocal.Item1;
                // The local error code wins when non-zero, otherwise the backup one. Example:
                // local 0 with backup 5 gives 5. The message still joins both parts with a comma.
                var errorCode = browseLocal.Item2.errorCode != 0 ? browseLocal.Item2.errorCode : (browseBackup.Item2.errorCode != 0 ? browseBackup.Item2.errorCode : 0);
                resp.error = new Error { errorCode = errorCode, errLogMessage = errorCode != 0 ? (browseLocal.Item2.errLogMessage + ", " + browseBackup.Item2.errLogMessage) : string.Empty };
            }

            return resp;
        }

        protected override EDiscoveryBrowseResp BrowseLocal()
        {
            var resp = new EDiscoveryBrowseResp { error = new Error { errorCode = (int)eDiscoverCreationErrorCode.E_EDISCOVERY_NO_ERROR } };
            if (browseReq.browseItem.clientID <= 0)
            {
                throw new EDiscoveryCreationException(1001, string.Format("Invalid clientId received: [{0}]", browseReq.browseItem.clientID));
            }

            BrowseLocalDetail();
            lock (lockLocalBrowse)
            {
                if (browseLocal == null)
                {
                    // Reached only if no tuple was stored; the failure is returned in the response
                    // instead of being thrown.
                    resp = new EDiscoveryBrowseResp { error = new Error { errorCode = 1013, errLogMessage = "Failed to browse source data. Please check if this client is accessable." } };
                }
                else
                {
                    // A failure caught inside BrowseLocalDetail arrives here as Item2, together
                    // with whatever items were collected before it.
                    resp = new EDiscoveryBrowseResp { error = browseLocal.Item2, itemDetail = new EDiscoveryBrowseDetaiInfo { fsLocal = browseLocal.Item1 } };
                }
            }

            return resp;
        }

        private HttpUtil.HttpReq BuildBrowseLocalRequest()
        {
            string thisMethodName = "EDiscoveryFileSystemBrowseService:BuildBrowseLocalRequest";
            // Targets the browseFS endpoint for this client on the web server.
            string siteUrl = string.Format("{0}/Client/{1}/browseFS", WebUtilities.GetWebServerURL(), browseReq.browseItem.clientID);
            logger.DebugLvl(thisMethodName, 10, "URI used to send request: [" + siteUrl + "]", new object[0]);
            var urlParameters = new NameValueCollection();
            // An empty path defaults to a URL-encoded backslash; a given path is sent as it is.
            urlParameters.Add("path", string.IsNullOrEmpty(browseReq.browseItem.path) ? HttpUtility.UrlEncode("\\") : browseReq.browseItem.path);
            urlParameters.Add("showFloppy", "false");
            urlParameters.Add("showCDROM", "false");
            urlParameters.Add("showNet", string.Format("{0}", browseReq.browseItem.showNetworkDrive));
            urlParameters.Add("folderOnly", "true");    // only show folders, don't show files under browse dir
            var headerParams = new NameValueCollection();
            // The current token is sent in the Authtoken header.
            headerParams.Add("Authtoken", TokenHelper.GetCurrentToken());
            return new HttpUtil.HttpReq
            {
                inputUrl = siteUrl,
                headerParams = headerParams,
                contentType = "application/xml",
                urlParams = urlParameters
            };
        }

        protected override void BrowseLocalDetail()
        {
            string thisMethodName = "EDiscoveryFileSystemBrowseService:BrowseLocalDetail";
            // Kept local and always stored in browseLocal at the end, so failures never leave this
            // method as exceptions.
            Error err = new Error { errorCode = (int)eDiscoverCreationErrorCode.E_EDISCOVERY_NO_ERROR };
            MachineBrowseResp browseResp = new MachineBrowseResp();
            try
            {
                logger.DebugLvl(thisMethodName, 10, "Start processing browsing this client " + string.Format("[{0}] local content", browseReq.browseItem.clientID), new object[0]);

                // get the OS type and check if the client is NAS, and if so use NAS backup browse-request
                Tuple<int, bool> OsID_isWindows = new dmClient().GetSimOsId(browseReq.browseItem.clientID);
                // A null lookup means the client is unknown; the catch below keeps the thrown code
                // 1001.
                if(OsID_isWindows == null)
                {
                    logger.DebugLvl(thisMethodName, 1, "Failed to get OS info for this clientId: " + string.Format("[{0}]", browseReq.browseItem.clientID), new object[0]);
                    throw new EDiscoveryCreationException(1001, "Client not found. Please re-crawl inventory to get updated client list. ");
                }

                // send the NAS Backup Request
                if (new dmClient().IsNasOs(OsID_isWindows.Item1))
                {
                    string backupBrowseReq = XMLHelper.encode(new NccMA_SubclientContentBrowseReq
                    {
                        clientId = browseReq.browseItem.clientID,
                        browsePath = HttpUtility.UrlDecode(string.IsNullOrEmpty(browseReq.browseItem.path) ? "/" : browseReq.browseItem.path)  // decode browse path, as final XML Req will include encode of this path, eg. in case mount point contains space
                    });
                    logger.DebugLvl(thisMethodName, 10, "NASBrowse: Request Message [" + backupBrowseReq + "].", new object[0]);
                    string sMachineResp = new eDiscovery().NASBrowse(backupBrowseReq, CurrentLoggedInUser.userId);
                    logger.DebugLvl(thisMethodName, 4, "NASBrowse: Response Message [" + sMachineResp + "].", new object[0]);
                    // An empty NAS reply throws 1013, which the catch keeps as the stored error.
                    if (string.IsNullOrEmpty(sMachineResp))
                    {
                        throw new EDiscoveryCreationException(1013, "Error browsing NAS client");
                    }

                    var nasResp = new NccMA_SubclientContentBrowseResp();
                    XMLHelper.ReadXml(sMachineResp, nasResp);
                    if (nasResp == null)
                    {
                        throw new EDiscoveryCreationException(1013, "Error parsing response");
                    }
                    else if (nasResp.errorCode == 0)
                    {
                        // Only directories are kept. Example: browse path "/vol1" with entry
                        // "docs" gives "/vol1/docs"; at root "/" no second slash is added.
                        browseResp.browseItems = new List<MachineBrowseItem>();
                        logger.DebugLvl(thisMethodName, 5, "NAS browse content rendered successfully", new object[0]);
                        nasResp.browseList?.ForEach(t =>
                        {
                            if (t.isDirectory)
                            {
                                browseResp.browseItems.Add(new MachineBrowseItem { name = t.content, utime = t.modifiedTime, fullPath = System.IO.Path.Combine(nasResp.browsePath == "/" ? nasResp.browsePath : nasResp.browsePath + "/", t.content) });
                            }
                        });
                    }
                    else
                    {
                        // A NAS error code is logged and passed on in the result error. The item
                        // list stays null.
                        logger.DebugLvl(thisMethodName, 1, "Failed to render NAS browse content with errorCode: " + string.Format("[{0}], errorMessage: [{1}]", nasResp.errorCode, nasResp.errorMessage), new object[0]);
                        err.errorCode = nasResp.errorCode;
                        err.errLogMessage = nasResp.errorMessage;
                    }
                }
                else
                {
                    // When no path is given, the root depends on the OS: a backslash for Windows,
                    // a slash otherwise.
                    string rootPath = OsID_isWindows.Item2 ? "\\" : "/";
                    // The network-drive flag is used only when the request marks it as specified;
                    // otherwise it is false.
                    string sMachineResp = OnBrowseFSClientEvent(browseReq.browseItem.clientID, HttpUtility.UrlDecode(string.IsNullOrEmpty(browseReq.browseItem.path) ? rootPath : browseReq.browseItem.path), browseReq.browseItem.showNetworkDriveFieldSpecified ? browseReq.browseItem.showNetworkDrive : false);
                    logger.DebugLvl(thisMethodName, 10, string.Format("End processing browsing this client [{0}] ", browseReq.browseItem.clientID) + "local content. Result: [" + sMachineResp + "]", new object[0]);
                    if (!string.IsNullOrEmpty(sMachineResp))
                    {
                        XMLHelper.ReadXml(sMachineResp, browseResp);
                        //for cloud apps, the path returned maybe an empty string or null
                        //so we should append a "\" to path. Otherwise, client will get
                        //an error for call getitem.
                        string folderPath;
                        if (!OsID_isWindows.Item2)
                        {   // non windows, add forwardslash only
                            // Example: "/home" becomes "/home/", "/" is kept, and a null path
                            // gives "/".
                            folderPath = browseResp.path?.EndsWith(rootPath) == true ? browseResp.path : browseResp.path + "/";   // always have forward slash in the path
                        }
                        else
                        {
                            // Windows paths are kept when they end in a backslash or contain both
                            // backslashes and slashes; otherwise a backslash is added, so C:\data
                            // becomes C:\data\.
                            if (browseResp.path?.EndsWith("\\") == true || (browseResp.path.Contains('\\') && browseResp.path?.Contains('/') != false))
                                folderPath = browseResp.path;
                            else
                                folderPath = browseResp.path + "\\";
                        }

                        string folder = folderPath;
                        // Null entries are dropped as well.
                        browseResp?.browseItems?.RemoveAll(t => t == null || t.fileType != 1); // remove files, we only browse folder, we should also remove the files provided by frontend
                        // Example: folder C:\data\ with name logs gives C:\data\logs.
                        browseResp?.browseItems?.ForEach(t => t.fullPath = System.IO.Path.Combine(folder, t.name));
                    }
                    else
                    {
                        throw new EDiscoveryCreationException(1013, string.Format("Error browsing this client [{0}]", browseReq.browseItem.clientID));
                    }
                }
                // Both branches end here; items are ordered by name with string.Compare, which is
                // culture-sensitive.
                browseResp.browseItems?.Sort((element1, element2) => string.Compare(element1.name, element2.name));
            }
            catch (Exception e)
            {
                logger.logException(thisMethodName, e);
                // Codes from EDiscoveryCreationException are kept; any other exception is recorded
                // as 1003.
                err.errorCode = (e is EDiscoveryCreationException) ? (e as EDiscoveryCreationException).errorCode : 1003;
                err.errLogMessage = e.Message;
            }

            // Stored even after a caught failure, so readers find a tuple once this has run.
            lock (lockLocalBrowse)
            {
                browseLocal = new Tuple<MachineBrowseResp, Error>(browseResp, err);
            }
        }

        private IBrowseUNC GetBrowseUNCInstance()
        {
            IBrowseUNC browseUNC = null;
            // Every protocol, including NFS and an unset one, gets BrowseUNCWINImpl; only the
            // non-CIFS values are logged.
            switch (browseReq.browseItem.protocol)
            {
                case SharedProtocol.SHARED_PROTOCOL_CIFS:
                    {
                        browseUNC = new BrowseUNCWINImpl();
                        break;
                    }
                case SharedProtocol.SHARED_PROTOCOL_NFS:
                case SharedProtocol.SHARED_PROTOCOL_NONE:
                default:
                    {
                        logger.DebugLvl("EDiscoveryBrowseService:GetBrowseUNCInstance", 10, "Undefined or protocol missing, get default :" + SharedProtocol.SHARED_PROTOCOL_CIFS.ToString(), new object[0]);
                        browseUNC = new BrowseUNCWINImpl();
                        break;
                    }
            }

            return browseUNC;
        }

        /// <summary>
        /// Only route by which non-NAS client folders are obtained; BrowseLocalDetail reads the
        /// handler's reply from the args.
        /// </summary>
        public event BrowseFSClientEventHandler BrowseFSClient;

        private string OnBrowseFSClientEvent(int clientId, string path, bool showNetworkDrive)
        {
            // Raises BrowseFSClient and returns the MachineResp a handler put in the args.
            // BrowseLocalDetail treats an empty reply as failure 1013.
            BrowseFSClientEventArgs args = new BrowseFSClientEventArgs(this.CurrentLoggedInUser.userId, this.LocaleId, clientId, path, false, false, showNetworkDrive, true, _isNasShareBrowse, _interfacePath);
            BrowseFSClient?.Invoke(this, args);
            return args.MachineResp;
        }
    }
}
