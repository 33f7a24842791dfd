/*
 * Declares UriTemplate as an empty class and UriTemplateMatch, whose Template property throws
 * NotImplementedException on both get and set.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace System
{
    public class UriTemplateMatch
    {
        public UriTemplate Template
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }

    public class UriTemplate
    {
    }
}
