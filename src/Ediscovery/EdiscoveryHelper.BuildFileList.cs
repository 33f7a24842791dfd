using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// The files of an action request (JSON list in req.files) as the JSON the workflow takes and
        /// as a list; both empty when the request names none.
        /// </summary>
        public (string FilesInJson, List<WorkflowFile> Files) BuildFileListInJsonString(AppMsg.EDiscoveryActionReq req)
        {
            List<WorkflowFile> files = string.IsNullOrWhiteSpace(req?.files) ? new List<WorkflowFile>() : JsonConvert.DeserializeObject<List<WorkflowFile>>(req.files) ?? new List<WorkflowFile>();
            return (JsonConvert.SerializeObject(files), files);
        }
    }
}
