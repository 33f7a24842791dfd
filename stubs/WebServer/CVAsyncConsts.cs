// Stand-in for the web server's async-local slot that holds the current request's context.
using System.Threading;

namespace CV.WebServer.Services
{
    public static class CVAsyncConsts
    {
        public static readonly AsyncLocal<WebRequestContext> HttpContextAsyncLocal = new AsyncLocal<WebRequestContext>();
    }
}
