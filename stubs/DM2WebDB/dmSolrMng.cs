// Stand-in for the management server's index-server task runner.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSolrMng
    {
        /// <summary>The folder-tagging batch size of the datasource (property FolderTaggingBatchSize, else the setting, else 1000).</summary>
        public static int getNormalizedBatchSizeForDatasourceFolderTagging(int datasourceId)
        {
            int size;
            return int.TryParse(WebDbStore.Value("datasourceProp", "value", "datasourceId", datasourceId, "name", "FolderTaggingBatchSize"), out size) && size > 0
                ? size : dmSetting.GetSettingIntValue("FolderTaggingBatchSize", 1000);
        }

        /// <summary>The client id of the management server (the client named in CommServClientName).</summary>
        public static int getClientId()
        {
            return WebDbStore.IntValue("client", "id", "name", new dmGlobalParam().GetGlobalParam("CommServClientName"));
        }

        /// <summary>Submits the task to the index server as a job; returns 0.</summary>
        public static int runSOLRTask(object taskRequest)
        {
            int taskId = WebDbStore.NewId("task", "taskId");
            WebDbStore.Insert("task", "taskId", taskId, "xml", WebDbStore.ToXml(taskRequest));
            dmJob.SubmitJob(0, taskId, "IndexServerTask");
            return 0;
        }
    }
}
