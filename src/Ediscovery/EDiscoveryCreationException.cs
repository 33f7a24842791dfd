/*
 * Exception that carries a numeric error code with its message; callers copy both into response
 * error fields when they catch it.
 */
using System;

namespace com.pelvevel.biz.Ediscovery
{
    public class EDiscoveryCreationException : Exception
    {
        public int errorCode;

        public enum UnSupportedErrorCodes { NFS = 1 }

        public EDiscoveryCreationException(int errCode, string errMsg) : base(errMsg)
        {
            this.errorCode = errCode;
        }
    }
}
