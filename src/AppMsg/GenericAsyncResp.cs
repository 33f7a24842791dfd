/*
 * Returns an error code, message and status; status defaults to NoRecordsFound.
 */
namespace AppMsg
{
    public class GenericAsyncResp
    {
        public int errorCode;
        public string errorMessage;
        public ProcessingStatus status;
    }
}
