namespace DM2ContentIndexingMsg
{
    public enum DM2CmdActionParameters
    {
        copyFilesOnOpen,
        displayOptions,
        forceCopyOnOpen,
        messageActions,
        openBehaviour
    }
}
