/*
 * Data contract for the properties of one indexed item: its datasource, file name and path,
 * document id, job ids and protection flag, plus optional application, archive and client
 * identifiers. Each member maps to the camel-case name given in its DataMember attribute.
 */
using System;
using System.Runtime.Serialization;


namespace com.pelvevel.biz.sea
{
    [DataContract(Namespace = "http://www.vendor.example/sea")]
    internal class OnlineDataProperties
    {
        /// <summary>
        /// Under DataContractSerializer, a member marked IsRequired with EmitDefaultValue false
        /// throws on serialization when it holds its default value. The nine required members here
        /// must therefore hold non-default values when serialized; a zero DatasourceId, a null
        /// Filename or a false IsProtected would throw.
        /// </summary>
        [DataMember(Name = "datasourceId", IsRequired = true, EmitDefaultValue = false)]
        public int DatasourceId { get; set; }
        [DataMember(Name = "datasourceType", IsRequired = true, EmitDefaultValue = false)]
        public string DatasourceType { get; set; }
        [DataMember(Name = "filename", IsRequired = true, EmitDefaultValue = false)]
        public string Filename { get; set; }
        [DataMember(Name = "filePath", IsRequired = true, EmitDefaultValue = false)]
        public string FilePath { get; set; }
        [DataMember(Name = "documentId", IsRequired = true, EmitDefaultValue = false)]
        public string DocumentId { get; set; }
        [DataMember(Name = "jobId", IsRequired = true, EmitDefaultValue = false)]
        public int JobId { get; set; }
        [DataMember(Name = "cijobId", IsRequired = true, EmitDefaultValue = false)]
        public int CIJobId { get; set; }
        [DataMember(Name = "isProtected", IsRequired = true, EmitDefaultValue = false)]
        public bool IsProtected { get; set; }
        /// <summary>
        /// IsFile is an int rather than a bool, so its serialized value is a number.
        /// </summary>
        [DataMember(Name = "isFile", IsRequired = true, EmitDefaultValue = false)]
        public int IsFile { get; set; }
        /// <summary>
        /// Optional members are left out of the output when they hold their default value, such as
        /// a zero AppId or a null TurboGuid.
        /// </summary>
        [DataMember(Name = "turboGuid", IsRequired = false, EmitDefaultValue = false)]
        public string TurboGuid { get; set; }
        [DataMember(Name = "commcellNumber", IsRequired = false, EmitDefaultValue = false)]
        public int CommcellNumber { get; set; }
        [DataMember(Name = "appId", IsRequired = false, EmitDefaultValue = false)]
        public int AppId { get; set; }
        [DataMember(Name = "appType", IsRequired = false, EmitDefaultValue = false)]
        public int AppType { get; set; }
        [DataMember(Name = "archiveFileId", IsRequired = false, EmitDefaultValue = false)]
        public long ArchiveFileId { get; set; }
        [DataMember(Name = "archiveFileOffset", IsRequired = false, EmitDefaultValue = false)]
        public long ArchiveFileOffset { get; set; }
        [DataMember(Name = "clientId", IsRequired = false, EmitDefaultValue = false)]
        public int ClientId { get; set; }
        [DataMember(Name = "appSpecificNodeId", IsRequired = false, EmitDefaultValue = false)]
        public String AppSpecificNodeId { get; set; }
        [DataMember(Name = "appSpecificNodeName", IsRequired = false, EmitDefaultValue = false)]
        public String AppSpecificNodeName { get; set; }
        [DataMember(Name = "appSpecificNodeOwnerId", IsRequired = false, EmitDefaultValue = false)]
        public String AppSpecificNodeOwnerId { get; set; }
    }
}
