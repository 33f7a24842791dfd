using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// This class overrides the logic to do email post processing only for PDF conversion
    /// </summary>
    public class PostProcessDownloadPDFImpl : PostProcessDownloadImpl
    {
        /// <summary>
        /// Property name the preview service uses to report the generated PDF path.
        /// </summary>
        protected const string PDFFilePathConst = "PDFFilePath";

        #region Process Methods
        /// <summary>
        /// Selects PDF conversion as the preview service operation for every item.
        /// </summary>
        protected override CEOperationType GetPreviewServiceOperationType()
        {
            return CEOperationType.CE_OP_PREVIEW_CONVERT_TO_PDF;
        }
        #endregion

        protected override string PreviewResponseOPFileConst
        {
            get
            {
                return PostProcessDownloadPDFImpl.PDFFilePathConst;
            }
        }

        public PostProcessDownloadPDFImpl(PostProcessDownloadReq req) : base(req)
        { }

    }
}
