/*
 * Carries a signed error code and an error message.
 */
namespace CVGuiDataContract
{
    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}
