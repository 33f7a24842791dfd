/*
 * Newtonsoft.Json writes and reads public fields and properties, so the lowercase fields carry
 * their values under their own names and the PascalCase auto-properties under theirs.
 */
using Newtonsoft.Json;

namespace com.pelvevel.biz.sea
{
    // A file handed to an e-discovery workflow action, as the request's file list (JSON) describes it.
    public class WorkflowFile
    {
        public string datasourceId;
        public string filePath;
        public string loginName;
        public int subClientId;
        public bool isBackupJob;
        public bool isCopied;

        public string DocumentId { get; set; }
        public int ClientId { get; set; }
        public int DatasourceType { get; set; }
        public string Name { get; set; }
        public string CreationTime { get; set; }
        public string ModifiedTime { get; set; }
        public string CategoryTag { get; set; }
        public string FolderAccessTimeTtlDtTag { get; set; }

        /// <summary>
        /// The three ignored properties only wrap the fields, so each of these values appears once
        /// in JSON, under the lowercase field name such as filePath; without the attribute it would
        /// be written a second time as FilePath.
        /// </summary>
        [JsonIgnore]
        public string DatasourceId
        {
            get { return datasourceId; }
            set { datasourceId = value; }
        }

        [JsonIgnore]
        public int SubClientId
        {
            get { return subClientId; }
            set { subClientId = value; }
        }

        [JsonIgnore]
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
    }
}
