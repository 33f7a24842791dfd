namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Fields needed to preview one content-indexed item.
    /// </summary>
    internal class CIPreviewInfo
    {
        /// <summary> Preview path </summary>
        public string PreviewPath;
        /// <summary>AppId</summary>
        public int AppId;
        /// <summary>CvOwner</summary>
        public string CvOwner;
        /// <summary>Path to preview file</summary>
        public string PreviewData;
    }
}
