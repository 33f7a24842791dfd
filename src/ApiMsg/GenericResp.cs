/*
 * Error result holding a numeric code and a message string.
 */
namespace ApiMsg
{
    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}
