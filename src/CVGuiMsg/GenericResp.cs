/*
 * Carries a signed error code and an error message.
 */
namespace CVGuiMsg
{
    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}
