/*
 * Server task kind with one implicit member at 0, which is the type's default.
 */
namespace IRMessages
{
    public enum ServerTaskType
    {
        CI_TASK_TYPE_CV_CENTRAL_INDEX
    }
}
