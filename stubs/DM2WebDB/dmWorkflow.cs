// Stand-in for the management server's workflows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmWorkflow
    {
        /// <summary>The workflow's id and the client (engine) it runs on; both 0 when there is no such workflow.</summary>
        public void GetWorkflowDetails(string workflowName, out int clientId, out int workflowId)
        {
            Dictionary<string, string> w = WebDbStore.Find("workflow", "name", workflowName);
            clientId = WebDbStore.Int(w, "clientId");
            workflowId = WebDbStore.Int(w, "id");
        }
    }
}
