/*
 * Runs an HTTP listener on the loopback address and sends each POST to the Route registered for
 * its exact path. Start launches a background thread that blocks on GetContext and hands each
 * request to the thread pool. Serve checks the method and the route, resolves the user from the
 * copied headers, decodes the XML body into the route's request type, calls the route and encodes
 * its result. Every outcome, thrown exceptions included, ends as one status code and a UTF-8 body.
 * Dispose closes the listener, and that ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CV.WebServer.Services;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using XmlManagedMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>
    /// Serves the route table over HTTP on 127.0.0.1: the request message comes as XML in a POST
    /// body, the caller is named by the Authtoken header, the response message goes back as XML.
    /// </summary>
    public class WebServiceHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keyed by absolute URL path and matched with the dictionary's own comparer; the caller's
        /// dictionary is kept as given, not copied.
        /// </summary>
        private readonly IDictionary<string, Route> routes;
        private Thread acceptThread;

        public WebServiceHost(int port, IDictionary<string, Route> routes)
        {
            this.routes = routes;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            // A background thread, so it does not keep the process alive once the foreground
            // threads end.
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "WebServiceHost" };
            acceptThread.Start();
        }

        private void Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; once Dispose closes the listener this call
                    // throws, and both catches end the loop.
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // Each request runs on a pool thread, so Serve calls can overlap while the loop
                // goes straight back to GetContext.
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext http)
        {
            const string source = "WebServiceHost:Serve";
            int status = 200;
            string body;
            Route route;
            try
            {
                // Anything but POST, or a path with no entry in routes, gets 404; AbsolutePath
                // excludes the query string, so the query never affects the match.
                if (http.Request.HttpMethod != "POST" || !routes.TryGetValue(http.Request.Url.AbsolutePath, out route))
                {
                    status = 404;
                    body = "No route " + http.Request.HttpMethod + " " + http.Request.Url.AbsolutePath;
                }
                else
                {
                    WebRequestContext context = new WebRequestContext();
                    // Every header is copied so that the token lookup and the route both see them
                    // through the WebRequestContext.
                    foreach (string key in http.Request.Headers.AllKeys)
                        context.Headers[key] = http.Request.Headers[key];
                    context.User = WebSessionInfoServiceImpl.GetUserForToken(WebSessionInfoServiceImpl.TokenHelper.GetCurrentToken(context));
                    // With no user the answer is 401, and the request body is never read.
                    if (context.User == null)
                    {
                        status = 401;
                        body = "The Authtoken header names no user";
                    }
                    else
                    {
                        string xml;
                        using (StreamReader reader = new StreamReader(http.Request.InputStream, Encoding.UTF8))
                            xml = reader.ReadToEnd();
                        CVAsyncConsts.HttpContextAsyncLocal.Value = context;
                        object request = XMLDecoder.Decode(xml, route.RequestType);
                        // Cleared before the call and read after it, so a value left from an
                        // earlier call cannot set this response's status.
                        Route.Made = null;
                        body = XMLEncoder.encode(route.Call(context, request));
                        // A non-OK HttpStatusCode on Route.Made replaces 200, and the encoded
                        // result is still sent as the body.
                        if (Route.Made != null && Route.Made.HttpStatusCode != HttpStatusCode.OK)
                            status = (int)Route.Made.HttpStatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in lookup, decoding, the call or encoding becomes a 500 whose body is
                // the exception text.
                GlobalInitializer.getLogger().logException(source, e);
                status = 500;
                body = e.ToString();
            }
            GlobalInitializer.getLogger().DebugLvl(source, 5, "{0} {1} -> {2}", http.Request.HttpMethod, http.Request.Url.AbsolutePath, status);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                http.Response.StatusCode = status;
                // The content type follows the status alone: only 200 is labeled XML.
                http.Response.ContentType = status == 200 ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
                http.Response.ContentLength64 = bytes.Length;
                http.Response.OutputStream.Write(bytes, 0, bytes.Length);
                http.Response.Close();
            }
            catch (ObjectDisposedException)
            {
                // the server was stopped while the answer was being sent
            }
            catch (HttpListenerException)
            {
                // the caller went away
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
