/*
 * Carries a preview request's outcome: success flag, error number, preview and search-text paths,
 * face-detection and geolocation strings, and extra name-value properties.
 */
using AppMsg;

namespace com.pelvevel.biz.search
{
    public class PreviewResponse
    {
        public bool Success {get;set;} 
        public string PreviewPath {get;set;} 
        public string SearchTextPath {get;set;} 
        public string FaceDetectionResp {get;set;}
        public string GeoLocationTags { get; set; }
        public int ErrNo { get; set; }
        public NameValueMaps CustomProperties { get; set; }
    }
}
