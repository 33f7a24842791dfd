/*
 * Declares event handler delegates for SharePoint browsing, file sharing and workflow submission,
 * plus enums for browse targets and workflow input names.
 */
using DM2WebDB;

namespace com.pelvevel.biz.Ediscovery
{
    public delegate void SharepointV2EventHandler(object sender, SharepointV2EventArgs args);
    public enum SharepointBrowseEventType
    {
        Sites,
        SubSites,
        AccessNodes
    }

    /// <summary>
    /// Values are implicit ordinals starting at zero, so inputs is 0 and INP_OPERATION is 1.
    /// Inserting or reordering a member shifts every later value.
    /// </summary>
    internal enum WorkflowInput
    {
        //always the same input value
        inputs,
        INP_OPERATION,
        INP_HANDLERID,
        INP_FILES,
        INP_DEST_LOC,
        INP_DEST_USER,
        INP_DEST_PASSWORD,
        INP_STORAGE_POLICY,
        INP_SUB_CLIENT_NAME,
        INP_APP_NAME,
        INP_PROXY_CLIENT,
        INP_WAIT_FOR_JOBS,
        INP_DELETE_FILES_POST_BACKUP,
        INP_SECOND_APPROVAL,
        INP_SEARCHREQUEST,
        INP_CLIENT_ID,
        INP_INDEX_CONFIG,
        INP_RETENTION_YEARS,
        INP_RETENTION_MONTHS,
        INP_RETENTION_DAYS,
        INP_USERLIST,
        INP_DELETE_FROM_BACKUP,
        INP_TASK_ID,
        INP_NOTIFY_USERS,
        INP_OPERATION_TYPE,
        INP_APPROVER_USERS,
        INP_SEARCH_KEYWORD,
        INP_SELECTED_FILES,
        INP_SEARCH_REQUEST
    }

    public delegate void ShareFileEventHandler(object sender, ShareDataEventArgs args);

    public delegate void SubmitWorkflowEventHandler(object sender, WorkflowEventArgs args);
}
