/*
 * Produces a downloadable file crawler package for a search data source. getInstance picks the
 * crawler for a DCubeDownloadCrawlerType. BaseDownloadCrawler.DoDownload checks the user id, the
 * data source id and edit permission, then runs init, ProcessDownload and PostProcessDownload in
 * that order. FileDownloadCrawler downloads a config file and a crawler executable from the data
 * source's search server and edits the config through the Win32 INI writer. It then adds local
 * helper files, packs the folder with CvPackingTool and registers the result as a download for the
 * user. Work happens in a new GUID folder under the restore folder, and PostProcessDownload then
 * removes the temporary parts.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.container.query;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Holds the factory method and the nested crawler types.
    /// </summary>
    public class DCubeDownloadCrawler
    {
        /// <summary>
        /// Only the File type is supported. Any other value throws a plain Exception instead of
        /// returning an Error, so callers must catch it.
        /// </summary>
        public BaseDownloadCrawler getInstance(DCubeDownloadCrawlerType type)
        {
            if (type == DCubeDownloadCrawlerType.File)
            {
                return new FileDownloadCrawler();
            }
            else
            {
                throw new Exception("Invalid SearchType provided");
            }
        }

        public abstract class BaseDownloadCrawler
        {
            /// <summary>
            /// GUID names the per-download folder. exportPath is the folder ProcessDownload fills,
            /// assigned by DoDownload from init. outputFile is the name of the packed executable.
            /// </summary>
            protected string GUID;
            protected string exportPath; //here we will put all crawler dependency
            protected string outputFile;

            /// <summary>
            /// GetCrawler names the crawler's folder under the restore path. ProcessDownload fills
            /// exportPath and reports through the returned Error. PostProcessDownload removes
            /// temporary files once ProcessDownload has returned.
            /// </summary>
            protected abstract string GetCrawler();
            protected abstract Error ProcessDownload(int userId, int datasourceId, String webconsoleUrl);
            protected abstract void PostProcessDownload();

            /// <summary>
            /// Win32 call that writes one key and value into a named section of an INI file;
            /// subclasses use it to edit downloaded config files in place.
            /// </summary>
            [DllImport("kernel32")]
            protected static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

            /// <summary>
            /// Creates the folder restore folder, then crawler name, then a new GUID, and returns
            /// its path. The local exportPath here does not set the field, which is why DoDownload
            /// stores the return value. A fresh GUID per call keeps separate downloads apart.
            /// </summary>
            protected virtual string init()
            {
                var crawler = GetCrawler();
                string downloadFolder = Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), crawler);
                GUID = Guid.NewGuid().ToString();
                var exportPath = Path.Combine(downloadFolder, GUID);

                System.IO.Directory.CreateDirectory(exportPath);
                return exportPath;
            }

            public Error DoDownload(int userId, int datasourceId, String webconsoleUrl)
            {
                Error error = null;
                var functionName = "BaseDownloadCrawler:DoDownload";


                // Checks run in order and stop at the first failure; no folder is created unless
                // all three pass.
                if (userId <= 0)
                {
                  error = utils.AddMsgError((int)winError.ERROR_INVALID_CLIENT, String.Format("Input userinformation is emtpy"), functionName);
                } 
                else if (datasourceId <= 0)
                {
                  error = utils.AddMsgError((int)DM2ContentIndexingMsg.SEError.SEER_INVALID_DATA_SOURCE, String.Format("Invalid datasource id is provided"), functionName);
                }
                else if(!(new dmSecurity().CheckPermissionOnEntity(userId, (int)DM2ContentIndexingMsg.DataFields.EDF_ADD_EDIT_DATA_SOURCE, CvEntitiesMsg.EntityType.EDM_SEARCH_DATA_SOURCE, datasourceId)))
                {
                  error = utils.AddMsgError((int)DM2ContentIndexingMsg.SEError.SEER_PERMISSION_DENIED, String.Format("Edit permission for data source is denied for the current user {0}", userId), functionName);
                }
                else
                {
                    // init must come first because ProcessDownload writes into exportPath.
                    // PostProcessDownload runs whatever Error ProcessDownload returned, so cleanup
                    // also follows failed downloads. Exceptions from init or from the cleanup
                    // itself leave DoDownload.
                    exportPath = init();
                    error = ProcessDownload(userId, datasourceId, webconsoleUrl);
                    PostProcessDownload();
                }
                
                return error;
            }

            protected void downloadFile(string url, string downloadFilePath)
            {
              string methodName = "BaseDownloadCrawler::downloadFile";
              // Failures are logged and then passed on to the caller.
              try {
                    string downloadedFileName = string.Empty;
                using (var webClient = new WebClient())
                {
                    // The first request is opened and closed only to read response headers. The
                    // file comes from a second request, so the url is fetched twice.
                    webClient.OpenRead(url).Close();
                    var contentDisposition = webClient.ResponseHeaders["content-disposition"];
                    webClient.DownloadFile(new Uri(url), downloadFilePath);
                }
              } catch(Exception e) {
                LogUtil.getLogger().logException(methodName, e);
                throw;
              }
            }

            protected string GetBasePath()
            {
                // GALAXY_HOME\Base, the source of CvFileCrawler.exe and the sfx file.
                return Path.Combine(dmConf.getGalaxyHomeDir(), "Base");
            }

            protected string GetCvSearchServicePath()
            {
                // GALAXY_HOME\CVSearchService\Bin, the source of the two DLLs copied into the
                // package.
                return Path.Combine(dmConf.getGalaxyHomeDir(), "CVSearchService", "Bin");
            }

            /// <summary>
            /// Registers filePath as a finished download for the user. It inserts a download set,
            /// records the path, the file length and the token, marks the status as 100, and
            /// returns the new download id.
            /// </summary>
            protected string AddExportEntry(int userId, string token, string filePath)
            {
                string methodName = "BaseDownloadCrawler:AddExportEntry";
                string userGUID = dmSecurity.getUserGuidFromUserId(userId);
                LogUtil.getLogger().DebugLvl(methodName, (int)LogUtil.debugLevel.debuglevel_5, "OutputFile [{0}] filePath [{1}]", token, filePath);
                try
                {
                        DownLoadSet downloadSet = new DownLoadSet(userGUID);

                        if (downloadSet.Insert(String.Empty, 12))
                        {
                            string downloadId = downloadSet.getDownLoadID();
                            DM2WebDB.dmDownload dmDownload_thread = new DM2WebDB.dmDownload();
                            dmDownload_thread.Update(downloadId, (int)EDMDownload.EDD_FILENAME, filePath, DM2WebLib.CVFile.GetFileLength(filePath), token, EDMDownload.EDD_UNKNOWN, 0);
                            dmDownload_thread.UpdateDownloadStatus(downloadId, 100);
                            return downloadId;
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.getLogger().logException(methodName, e);
                    }

                // Returned when the insert fails or throws; the caller then reports an error.
                return null;
            }
        }

        /// <summary>
        /// INI section and key names written by PopulateConfigProperties, and the file names used
        /// to assemble the package.
        /// </summary>
        public class FileDownloadCrawler : BaseDownloadCrawler
        {
            private const String FSCRAWLER_SECTION = "fscrawler_options";
            private const String SEARCHENGINE_SECTION = "Search_Engine";
            private const String LOGENGINE_SECTION = "Log_Files";
            private const String WEBCONSOLE_URL = "WebconsoleUrl";
            private const String WEBCONSOLE_PUSHDATA = "UsePushProxy";
            private const String WEBCONSOLE_PROXY_TOKEN = "ProxyAuthtoken";
            private const String CONFIG_INI = "config.ini";
            private const String CV_FILE_CRAWLER_EXE = "CvFileCrawler.exe";
            private const String FSCRAWLER_EXE = "fscrawler.exe";
            private const String SETUP_EXE = "setup.exe";
            private const String JSON_DLL = "Newtonsoft.Json.dll";
            private const String LOGGING_DLL = "CvManagedLogger.dll";
            private const String SLX_FILE = "CvFileCrawler.sfx";
            private const String DOWNLOAD = "download";
            private const String JOB_RESULT_DIR = "jobresultdir";
            private const String LOG_DIR = "dirpath";
            /// <summary>
            /// Set by ProcessDownload and read by PostProcessDownload. They stay null if
            /// ProcessDownload stops before setting them, and the cleanup checks skip them in that
            /// case.
            /// </summary>
            private String packDir;
            private String sfxFilePath;
            protected override string init()
            {
                // Adds a download subfolder, so exportPath becomes restore folder, then
                // DataCubeFsCrawler, then GUID, then download. Its parent, the GUID folder, holds
                // the sfx copy, PackTemp and the registered output.
                var path = Path.Combine(base.init(), DOWNLOAD);
                System.IO.Directory.CreateDirectory(path);
                return path;
            }

            protected override string GetCrawler()
            {
                return "DataCubeFsCrawler";
            }

            protected override Error ProcessDownload(int userId, int datasourceId, String webconsoleUrl)
            {
                var functionName = "FileDownloadCrawler:ProcessDownload";                
                Error error = new Error();
              
                try
                {
                    String searchEngineName = string.Empty;
                    // Looks up the data source by id for this user. Only the first returned entry
                    // supplies the name, cloud id and client id.
                    DataSourceBasicInfo searchInfo = new DatasourceHandler().GetDataSourcesBasicInfo(userId, datasourceId, 0, SEDSType.SEDS_NONE, 0, false, DCubeCapability.NONE, false);
                    if (searchInfo == null || searchInfo.datasources == null || !searchInfo.datasources.Any())
                    {
                        error = utils.AddMsgError((int)DM2ContentIndexingMsg.SEError.SEER_INVALID_DATA_SOURCE, String.Format("Invalid datasource information provided"), functionName);
                    }
                    else
                    {
                        searchEngineName = searchInfo.datasources[0].dataSourceName;
                        long cloudId = searchInfo.datasources[0].cloudID;
                    
                        // An empty REST base URL means no search server was found for the cloud;
                        // the Error is returned and nothing is downloaded.
                        String restBaseURL = SEACommonUtils.getRestBaseURL(searchInfo.datasources[0].cloudID, searchInfo.datasources[0].clientId);
                        if (String.IsNullOrEmpty(restBaseURL))
                        {
                            error = utils.AddMsgError((int)winError.ERROR_CVSE_SEARCH_SERVER_NOT_FOUND, String.Format("CIServer not found for cloudid " + cloudId), functionName);
                        } 
                        else
                        {
                            string url = string.Empty;

                            //Get configSection
                            url = String.Format("{0}{1}", restBaseURL, "/datasource/download/fsconfig?datasourceId={0}");
                            url = string.Format(url, datasourceId);
                            downloadFile(url, Path.Combine(exportPath, CONFIG_INI));

                            //Get crawler
                            url = String.Format("{0}{1}", restBaseURL, "/datasource/download/fscrawler");
                            downloadFile(url, Path.Combine(exportPath, FSCRAWLER_EXE));

                            //Update configSection
                            PopulateConfigProperties(Path.Combine(exportPath, CONFIG_INI),userId, webconsoleUrl);
                        
                            // rootDir is the GUID folder, one level above exportPath. packDir, the
                            // sfx copy and the registered executable live there, so exportPath
                            // holds only the files being packed.
                            String rootDir = System.IO.Directory.GetParent(exportPath).FullName;
                        
                            packDir = Path.Combine(rootDir, "PackTemp");
                        
                            sfxFilePath = Path.Combine(rootDir, SLX_FILE);
                            //copyFile(%GALAXY_HOME%\\Base\\CvFileCrawler.exe
                            DM2WebLib.CVFile.CopyFile(Path.Combine(GetBasePath(), CV_FILE_CRAWLER_EXE), Path.Combine(exportPath, SETUP_EXE), true, false);
                            // Together with the copy above, which places the local
                            // CvFileCrawler.exe into exportPath as setup.exe, these copies add two
                            // DLLs from the search service folder. The sfx file goes to rootDir
                            // instead; existing targets are overwritten.
                            DM2WebLib.CVFile.CopyFile(Path.Combine(GetCvSearchServicePath(), JSON_DLL), Path.Combine(exportPath, JSON_DLL), true, false);
                            DM2WebLib.CVFile.CopyFile(Path.Combine(GetCvSearchServicePath(), LOGGING_DLL), Path.Combine(exportPath, LOGGING_DLL), true, false);
                            DM2WebLib.CVFile.CopyFile(Path.Combine(GetBasePath(), SLX_FILE), sfxFilePath, true, false);


                            // A data source named Sales yields CvFileCrawler-Sales.exe; this name
                            // is both the download token and the file registered under rootDir.
                            outputFile = string.Format("CvFileCrawler-{0}.exe", searchEngineName);


                            //Pack
                            new CvPackingTool(SETUP_EXE, exportPath, outputFile).Pack();

                            //Add to download set
                            var outputId = AddExportEntry(userId, outputFile, Path.Combine(rootDir, outputFile));
                            // On success the returned Error carries ERROR_SUCCESS with the
                            // download id as its message, which is how the caller receives the id.
                            if (String.IsNullOrEmpty(outputId))
                                error = utils.AddMsgError((int)winError.ERROR_EXCEPTION_OCCURED, "Failed to add the download entry", functionName);
                            else
                                error = utils.AddMsgError((int)winError.ERROR_SUCCESS, outputId, functionName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed download or copy, becomes an Error holding
                    // the exception message. DoDownload still runs PostProcessDownload afterwards.
                    error = utils.AddMsgError((int)winError.ERROR_EXCEPTION_OCCURED, ex.Message, functionName);
                    LogUtil.getLogger().logException(functionName, ex);
                }

                return error;
            }

            protected override void PostProcessDownload()
            {
                string methodName = "FileDownloadCrawler";
                // Removes PackTemp if present, then the download folder, then the sfx copy. The
                // GUID folder and the executable registered there are left for the download entry.
                // Directory.Delete throws if exportPath no longer exists.
                if (!string.IsNullOrEmpty(packDir) && Directory.Exists(packDir))
                {
                    LogUtil.getLogger().DebugLvl(methodName, (int)LogUtil.debugLevel.debuglevel_5, "Deleting the package directory {0}", packDir);
                    Directory.Delete(packDir, true);
                }

                LogUtil.getLogger().DebugLvl(methodName, (int)LogUtil.debugLevel.debuglevel_5, "Deleting the dowloaded directory {0}", exportPath);
                Directory.Delete(exportPath, true);

                if (System.IO.File.Exists(sfxFilePath))
                {
                    LogUtil.getLogger().DebugLvl(methodName, (int)LogUtil.debugLevel.debuglevel_5, "Deleting the sfx file {0}", sfxFilePath);
                    System.IO.File.Delete(sfxFilePath);
                }
            }

            /// <summary>
            /// Writes four settings into the downloaded config.ini: the web console URL,
            /// UsePushProxy set to true, and the job result and log directories both set to the
            /// relative path.
            /// </summary>
            private void PopulateConfigProperties(string filePath, int userId, String webconsoleUrl)
            {
                string strProxyAuthToken = string.Empty;
                //Search_Engine::WebconsoleUrl
                WritePrivateProfileString(SEARCHENGINE_SECTION, WEBCONSOLE_URL, webconsoleUrl, filePath);

                //fscrawler_options::UsePushProxy
                WritePrivateProfileString(FSCRAWLER_SECTION, WEBCONSOLE_PUSHDATA, "true", filePath);

                //fscrawler_options::jobresultdir
                WritePrivateProfileString(FSCRAWLER_SECTION, JOB_RESULT_DIR, ".", filePath);

                //Log_Files::dirpath
                WritePrivateProfileString(LOGENGINE_SECTION, LOG_DIR, ".", filePath);


            }
        }

    }
}
