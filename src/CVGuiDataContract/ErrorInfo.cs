/*
 * Pairs an unsigned error code with its message text.
 */
namespace CVGuiDataContract
{
    public class ErrorInfo
    {
        public uint errorCode;
        public string errorString;
    }
}
