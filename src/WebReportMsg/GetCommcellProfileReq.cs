/*
 * Request for a user's profile task, with one attribute pair and the task's basic properties.
 */
namespace WebReportMsg
{
    public class GetCommcellProfileReq
    {
        public int userId;
        public ProfileTaskProp prop;
        public CommcellProfileTask taskBasicprop;
    }
}
