using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using GlobalInitializer = global::com.pelvevel.biz.legacy.GlobalInitializer;

namespace com.pelvevel.biz.reviewSet
{
    /// <summary>
    /// The steps of a review set data analysis: a data source and handler of its own for the
    /// analysed data, their ids saved with the review set, and the R script that reads the review
    /// set core and fills the analysis core, given its input in a JSON file.
    /// </summary>
    public class ReviewSetDataAnalysis
    {
        /// <summary>The review set property that holds the data source id of the analysis option.</summary>
        private static string DataSourceProperty(AnalyzeDataReq req)
        {
            if (req.analyzeDataOption == AnalyzeDataOptions.CONVERSATION_DATA)
            {
                return ReviewsetProperty.ConversationDataSourceId;
            }
            if (req.analyzeDataOption == AnalyzeDataOptions.EMAIL_NETWORK_DATA)
            {
                return ReviewsetProperty.EmailNetworkDataSourceId;
            }
            return ReviewsetProperty.DataSourceId;
        }

        // The JSON input and the R scripts lie in one folder under the home directory.
        private static string AnalysisFolder()
        {
            return Path.Combine(dmConf.getGalaxyHomeDir(), "Base", "ReviewSetAnalysis");
        }

        private static string JsonFilePath(AnalyzeDataReq req)
        {
            return Path.Combine(AnalysisFolder(), req.containerId + "_" + req.analyzeDataOption + ".json");
        }

        public GetCollectionsResp createDataSource(AnalyzeDataReq req, int userId)
        {
            CreateDataSourceReq newReq = new CreateDataSourceReq();
            CreateCollectionReq newColReq = new CreateCollectionReq();
            CIServer newCiServer = new CIServer();
            SEDataSource newSeDs = new SEDataSource();

            newColReq.attribute = (int)SECoreCollectionAttribute.SEARCH_UI_INDEX_COLLECTION;
            newColReq.collectionName = global::com.pelvevel.biz.search.ReviewSetSearchImpl.GetCoreName(req.containerId) + "_" + req.analyzeDataOption;
            newCiServer.cloudID = global::com.pelvevel.biz.search.ReviewSetIndexStore.CloudId;
            newColReq.ciserver = newCiServer;
            newSeDs.attribute = 0;
            newSeDs.datasourceName = req.containerId + "_" + DataSourceProperty(req);
            newSeDs.datasourceType = SEDSType.EMAIL_FILE_DISCOVERY;
            newReq.collectionReq = newColReq;
            newReq.dataSource = newSeDs;
            return new global::com.pelvevel.biz.sea.DatasourceHandler().CreateDatasource(newReq, userId);
        }

        public global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfoResp createHandler(int datasourceId, int userId)
        {
            return new global::com.pelvevel.biz.sea.SearchHandler().GetDefaultHandler(userId, datasourceId);
        }

        /// <summary>Saves the data source id under containerId_property, the key the analysis looks for, and the handler id beside it.</summary>
        public List<Error> createDCEntityLookUpEntry(int datasourceId, int handlerId, AnalyzeDataReq req, List<Error> errList)
        {
            const string METHOD_NAME = "ReviewSetDataAnalysis:createDCEntityLookUpEntry";
            string property = DataSourceProperty(req);
            AppDataContract.DCSaveLookupEntityReq saveReq = new AppDataContract.DCSaveLookupEntityReq();
            saveReq.entitiesToSave = new List<AppDataContract.DCLookupEntity>();
            saveReq.entitiesToSave.Add(new AppDataContract.DCLookupEntity { entityType = AppDataContract.DCEntityType.REVIEWSET, id = req.containerId, name = req.containerId + "_" + property, description = datasourceId.ToString() });
            saveReq.entitiesToSave.Add(new AppDataContract.DCLookupEntity { entityType = AppDataContract.DCEntityType.REVIEWSET, id = req.containerId, name = req.containerId + "_" + property + "_" + ReviewsetProperty.HandlerId, description = handlerId.ToString() });
            try
            {
                AppMsg.GenericResp saveResp = new DM2WebDB.DownloadCenter.dbDCLookupEntity().SaveEntityProperties(saveReq);
                if (saveResp != null && saveResp.errorCode > 0)
                {
                    errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(4501, "Error while saving data source and handler id info for ReviewSet", METHOD_NAME));
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(4501, "Error while saving data source and handler id info for ReviewSet", METHOD_NAME));
            }
            return errList;
        }

        /// <summary>Writes the R script's input; -1 when the file cannot be written, else 0.</summary>
        public int createJsonFile(AnalyzeDataReq req, string coreName)
        {
            const string METHOD_NAME = "ReviewSetDataAnalysis:createJsonFile";
            try
            {
                JObject input = new JObject();
                input["containerId"] = req.containerId;
                input["analyzeDataOption"] = req.analyzeDataOption.ToString();
                input["sourceCore"] = global::com.pelvevel.biz.search.ReviewSetSearchImpl.GetCoreName(req.containerId);
                input["targetCore"] = coreName;
                Directory.CreateDirectory(AnalysisFolder());
                File.WriteAllText(JsonFilePath(req), input.ToString());
                return 0;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                return -1;
            }
        }

        /// <summary>Runs the option's script (OPTION.R) on the JSON input; its output, or null when it cannot start or fails.</summary>
        public string runRscript(AnalyzeDataReq req)
        {
            const string METHOD_NAME = "ReviewSetDataAnalysis:runRscript";
            try
            {
                ProcessStartInfo ps = new ProcessStartInfo("Rscript");
                ps.ArgumentList.Add(Path.Combine(AnalysisFolder(), req.analyzeDataOption + ".R"));
                ps.ArgumentList.Add(JsonFilePath(req));
                ps.WorkingDirectory = AnalysisFolder();
                ps.UseShellExecute = false;
                ps.RedirectStandardOutput = true;
                using (Process p = Process.Start(ps))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Rscript exited with [{0}]: [{1}]", p.ExitCode, output);
                    return p.ExitCode == 0 ? output : null;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                return null;
            }
        }
    }
}
