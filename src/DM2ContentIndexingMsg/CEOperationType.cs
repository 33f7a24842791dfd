/*
 * Operation kinds as single bits, so they combine with bitwise OR: CE_OP_PREVIEW_CONVERT_TO_PDF |
 * ceotExtractPreview is 2 | 4 = 6, and zero names no member.
 */
using System;

namespace DM2ContentIndexingMsg
{
    [Flags]
    public enum CEOperationType
    {
        kEDiscoveryRedactPreview = 1,
        CE_OP_PREVIEW_CONVERT_TO_PDF = 2,
        ceotExtractPreview = 4,
        ceotExtractPreviewAndSearchText = 8,
        FileContent = 16,
        GENERATE_PREVIEW_AND_REDACT = 32,
        getCEOperationTypeFullPreview = 64,
        OP_PREVIEW = 128,
        Text = 256
    }
}
