namespace com.pelvevel.biz.Ediscovery
{
    public delegate void SendWorkQueueEventHandler(object sender, WorkQueueEventArgs args);
    /// <summary>
    /// Keys for work queue items; WORKTOKEN_DOWNLOAD_PATH is 0 and
    /// WORK_TOKEN_FILE_MONITORING_CHANGED is 1.
    /// </summary>
    public enum WorkToken 
    {
        /// <summary>
        /// Folder on CV Server Node into which files/folders would be restored to...
        /// </summary>
        WORKTOKEN_DOWNLOAD_PATH,
        /// <summary>
        /// FileMonitoringManager.RetentionMode changed - see EdiscoveryInventoryController.UpdateConfig().
        /// </summary>
        WORK_TOKEN_FILE_MONITORING_CHANGED
    }

    public delegate void ExportOneDriveFilesEventHandler(object sender, ExportOneDriveFilesEventArgs args);
}
