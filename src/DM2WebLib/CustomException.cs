using System;

namespace DM2WebLib
{
    /// <summary>An error with the error code the web service returns for it.</summary>
    public class CustomException : Exception
    {
        public int ErrorCode { get; private set; }

        public CustomException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public CustomException(uint errorCode, string message) : this((int)errorCode, message)
        {
        }

        public CustomException(Enum errorCode, string message) : this(Convert.ToInt32(errorCode), message)
        {
        }
    }
}
