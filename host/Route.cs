using System;
using com.pelvevel.biz.http;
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

        /// <summary>The service object (HttpBaseModule) the call on this thread made; the host answers its status when not OK.</summary>
        [ThreadStatic] public static HttpBaseModule Made;

        /// <summary>Takes the call's service object as the web server does: status reset for the request, read after the call.</summary>
        public static T Module<T>(T module) where T : HttpBaseModule
        {
            module.ResetStatus();
            Made = module;
            return module;
        }

        public static Route Of<TRequest>(Func<WebRequestContext, TRequest, object> call)
        {
            return new Route { RequestType = typeof(TRequest), Call = (context, request) => call(context, (TRequest)request) };
        }
    }
}
