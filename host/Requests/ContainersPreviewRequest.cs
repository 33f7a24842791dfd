using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of a PreviewProcessor: the preview file (or zip) and the entry to read, and the preview request.</summary>
    public class ContainersPreviewRequest
    {
        public string previewPath;
        public string fileToRead;
        public PreviewRequest previewInputs;
    }
}
