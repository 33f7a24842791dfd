/*
 * Plain data classes for JSON: a folder facet request made of a query string, a type, a size and
 * two count queries, and a request-for-action record whose properties Newtonsoft.Json writes and
 * reads under fixed key names.
 */
using Newtonsoft.Json;


namespace com.pelvevel.biz.Ediscovery
{
    class FolderFacet
    {
        public EdiscoveryFolderTaggingJson Folder { get; set; }
    }

    class EdiscoveryFolderTaggingJson
    {
        public string type { get; set; }
        public string q { get; set; }
        public EdiscoveryFolderTaggingFacetReq facet { get; set; }
    }

    class EdiscoveryFolderTaggingFacetReq
    {
        public string Size { get; set; }
        public EdiscoveryFolderCount FilesCount { get; set; }
        public EdiscoveryFolderCount FoldersCount { get; set; }
    }

    class EdiscoveryFolderCount
    {
        public string query { get; set; }
    }

    class RequestForActionInfo
    {
        [JsonProperty (PropertyName = "Reviewers")]
        public string Reviewers { get; set; }

        [JsonProperty (PropertyName = "Approvers")]
        public string Approvers { get; set; }

        [JsonProperty (PropertyName = "ClientId")]
        public int ClientId { get; set; }

        /// <summary>
        /// TaskName is written and read under the JSON key "Name", not under its property name.
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        public string TaskName { get; set; }
    }
}
