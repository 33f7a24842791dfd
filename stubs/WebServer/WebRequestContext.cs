// Stand-in for the web server's request context (the web-service layer is not in this repository):
// the start fills one per HTTP request with its headers and the signed-in user.
using System;
using System.Collections.Generic;

namespace CV.WebServer.Services
{
    public class WebRequestContext
    {
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public WebSessionInfoServiceImpl.SignedInUser User;
    }
}
