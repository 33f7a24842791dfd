/*
 * Shared string keys and numeric limits used by task manager code. They cover names used as JSON
 * and property keys, review outcomes, placeholder tokens, a separator, and limits on rows per call
 * and files per workflow. All are compile-time constants, so each use copies the value into the
 * calling code.
 */
namespace com.pelvevel.biz.Ediscovery
{
    class TaskManagerConstants 
    {
        public const string TASK_OWNER = "taskOwner";
        public const string TASK_DELETE_RESULT = "DeleteResp";
        public const string TASK_DOC_REVIEW_RESULT = "ReviewResult";
        public const string TASK_DOC_REVIEW_ACCEPT = "Accept";
        public const string TASK_DOC_REVIEW_DECLINE = "Decline";
        public const string TASK_FILE_NAME = "Document";
        /// <summary>
        /// These two are the literal placeholder text that string.Format replaces with its first
        /// and second argument.
        /// </summary>
        public const string TASK_0 = "{0}";
        public const string TASK_1 = "{1}";
        public const string CONSENT = "ConsentFor";
        /// <summary>
        /// The JSON_ keys are lowercase, while several TASK_ keys are capitalized; lookups that
        /// compare keys case-sensitively must use them exactly as written.
        /// </summary>
        public const string JSON_DSID = "dsid";
        public const string JSON_DSTYPE = "dstype";
        public const string JSON_FILE = "file";
        public const string JSON_PATH = "path";
        public const string JSON_FOLDER_IGNORE_CATEGORY_TAG = "categorytag";
        public const string AUDIT_SEPARATOR = ",";

        public const string TASK_ENTITIES = "entities";
        public const int TASK_MAX_LEVEL = 1;

        public const int NUMROW = 50;           // max number of rows to be retrieved in one call

        public const int NUM_FILES_WORKFLOW = 1000; // max number of files to be grouped into one workflow

        public const string TASK_RESULT = "TaskResult";
        public const string NAME = "name";
        public const string VALUE = "value";
        public const string RISK_PREFIX = "Risk_";
        public const int RISK_IGNORE_ALL_VALUE = 3336;

        public const string TASK_DELETE_FROM_BACKUP = "DeleteFromBackup";
        public const string EXPIRY_DATE = "ExpiryDate";

        public const string TASK_NAME = "Name";
        public const int EMPTY_DATASOURCES_FEDERATED_ID = -1;
        public const string ENABLE_REDACTION = "ENABLE_REDACTION";
    }
}
