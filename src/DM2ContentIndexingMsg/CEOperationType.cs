namespace DM2ContentIndexingMsg
{
    public enum CEOperationType
    {
        kEDiscoveryRedactPreview,
        CE_OP_PREVIEW_CONVERT_TO_PDF,
        ceotExtractPreview,
        ceotExtractPreviewAndSearchText,
        FileContent,
        GENERATE_PREVIEW_AND_REDACT,
        getCEOperationTypeFullPreview,
        OP_PREVIEW,
        Text
    }
}
