// Stand-in for the management server's index-server task runner (its Solr utility library).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2SolrUtility
{
    public class dmSolrMng
    {
        /// <summary>The folder-tagging batch size of the datasource (property FolderTaggingBatchSize, else the setting, else 1000).</summary>
        public static int getNormalizedBatchSizeForDatasourceFolderTagging(string datasourceId)
        {
            int size;
            return int.TryParse(DM2WebDB.WebDbStore.Value("datasourceProp", "value", "datasourceId", datasourceId, "name", "FolderTaggingBatchSize"), out size) && size > 0
                ? size : DM2WebDB.dmSetting.GetSettingIntValue("FolderTaggingBatchSize", 1000);
        }

        /// <summary>The client id of the management server (the client named in CommServClientName).</summary>
        public static int getClientId()
        {
            return DM2WebDB.WebDbStore.IntValue("client", "id", "name", new DM2WebDB.dmGlobalParam().GetGlobalParam("CommServClientName"));
        }

        /// <summary>Submits the task to the index server as a job; returns 0.</summary>
        public static int runSOLRTask(object taskRequest)
        {
            int taskId = DM2WebDB.WebDbStore.NewId("task", "taskId");
            DM2WebDB.WebDbStore.Insert("task", "taskId", taskId, "xml", DM2WebDB.WebDbStore.ToXml(taskRequest));
            DM2WebDB.dmJob.SubmitJob(0, taskId, "IndexServerTask");
            return 0;
        }
    }
}
