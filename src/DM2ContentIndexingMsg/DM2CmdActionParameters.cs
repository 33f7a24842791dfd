/*
 * Lists twenty-two parameter names valued 0 to 21 in declaration order, so adding a member
 * anywhere but the end changes later values.
 */
namespace DM2ContentIndexingMsg
{
    public enum DM2CmdActionParameters
    {
        copyFilesOnOpen,
        displayOptions,
        forceCopyOnOpen,
        messageActions,
        openBehaviour,
        /// <summary>
        /// Alphabetical order restarts here, so cacheDir is 5.
        /// </summary>
        cacheDir,
        cacheFiles,
        cacheMedia,
        ciLogLevel,
        enableCaching,
        install32BitHash,
        installer32BitPath,
        installerPath,
        installHash,
        maxCacheSize,
        maxConcurrentCrawlers,
        minAvailMemory,
        minCacheStoreTime,
        minMemoryUsage,
        msiInstaller,
        msiInstallerPath,
        updateInterval
    }
}
