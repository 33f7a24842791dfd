/*
 * Declares WebOperationContext, OutgoingWebResponseContext and OutgoingWebRequestContext inside
 * the System.ServiceModel.Web namespace. WebOperationContext implements
 * IExtension<OperationContext>, but Attach, Detach and its request and response accessors all
 * throw NotImplementedException. The static Current getter returns normally, but its value is
 * null. Because of that, code that reaches an instance member through Current gets a
 * NullReferenceException before any of those throws can run.
 */
using System;
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebOperationContext : IExtension<OperationContext>
    {
        public void Attach(OperationContext owner)
        {
            throw new System.NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }

        public void Detach(OperationContext owner)
        {
            throw new System.NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }

        /// <summary>
        /// Outside a WCF service there is no operation context: null.
        /// </summary>
        public static WebOperationContext Current
        {
            get
            {
                return null;
            }
        }

        public OutgoingWebRequestContext OutgoingRequest
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public OutgoingWebResponseContext OutgoingResponse
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public WebOperationContext.IncomingWebRequestContext IncomingRequest
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Because the class is nested, code refers to it as
        /// WebOperationContext.IncomingWebRequestContext; its Headers getter throws.
        /// </summary>
        public class IncomingWebRequestContext
        {
            public WebHeaderCollection Headers
            {
                get
                {
                    throw new NotImplementedException();
                }
            }
        }
    }

    /// <summary>
    /// Plain auto-properties with no validation; StatusCode stays at the enum default of 0 until it
    /// is set.
    /// </summary>
    public class OutgoingWebResponseContext
    {
        public HttpStatusCode StatusCode { get; set; }
        public String StatusDescription { get; set; }
    }


    public class OutgoingWebRequestContext
    {
    }
}
