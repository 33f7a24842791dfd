using System.Net;

namespace com.pelvevel.biz.http
{
    /// <summary>
    /// Base class for various http module types
    /// </summary>
    public abstract class HttpBaseModule
    {
        private HttpStatusCode httpStatusCode = HttpStatusCode.OK;

        /// <summary>
        /// http status code to be returned for the request made
        /// </summary>
        public HttpStatusCode HttpStatusCode
        {
            get { return httpStatusCode; }
        }

        private int errorCode;

        private string errorMessage;

        private bool isInitialized = false;
     

        /// <summary>
        /// set http status code for the request
        /// </summary>
        public void SetStatus(HttpStatusCode statusCode)
        {
            if (!isInitialized)
            {
                httpStatusCode = statusCode;
                isInitialized = true;
            }
        }

        /// <summary>
        /// set http status code, error code and error message for the request
        /// </summary>
        public void SetStatus(HttpStatusCode statusCode, int errorCode, string errorMessage)
        {
            if (!isInitialized)
            {
                httpStatusCode = statusCode;
                this.errorCode = errorCode;
                this.errorMessage = errorMessage;
                isInitialized = true;
            }
        }

        /// <summary>
        /// Reset HTTP Status code
        /// </summary>
        public void ResetStatus()
        {
            this.httpStatusCode = HttpStatusCode.OK;
            this.errorCode = 0;
            this.errorMessage = null;
            this.isInitialized = false;
        }
    }
}
