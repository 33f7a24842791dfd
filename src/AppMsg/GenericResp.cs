/*
 * Carries an XmlMsg error code and message; iserrorMessageSet is true for any non-null message,
 * even zero-length.
 */
namespace AppMsg
{
    public class GenericResp : XmlMsg
    {
        public int errorCode;
        public string errorMessage;
        public bool iserrorMessageSet
        {
            get { return errorMessage != null; }
        }
    }
}
