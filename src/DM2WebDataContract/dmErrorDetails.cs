namespace DM2WebDataContract
{
    /// <summary>The error details a report-database call answers (the code and message of its reply).</summary>
    public class dmErrorDetails
    {
        public int errorCode;
        public string errorMessage;

        public static implicit operator dmErrorDetails(AppMsg.GenericResp resp)
        {
            return resp == null ? null : new dmErrorDetails { errorCode = resp.errorCode, errorMessage = resp.errorMessage };
        }
    }
}
