/*
 * Common restore flags, e.g. synchronous restore, unconditional overwrite and PDF conversion.
 */
namespace TMMsgMsg
{
    public class RestoreCommonOptions
    {
        public bool syncRestore, recoverToRecoveredItemsFolder, restoreDataInsteadOfStub, unconditionalOverwrite, convertToPDF;
    }
}
