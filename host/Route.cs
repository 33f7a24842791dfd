using System;
using CV.WebServer.Services;

namespace com.pelvevel.biz.host
{
    /// <summary>
    /// One route of the web-service host: the type of the request message it reads and the
    /// business call it makes with it.
    /// </summary>
    public class Route
    {
        public Type RequestType;
        public Func<WebRequestContext, object, object> Call;

        public static Route Of<TRequest>(Func<WebRequestContext, TRequest, object> call)
        {
            return new Route { RequestType = typeof(TRequest), Call = (context, request) => call(context, (TRequest)request) };
        }
    }
}
