/*
 * Defines a real-time client contract that connects by name and sends calls addressed by
 * controller and method with variable arguments. It raises connect and disconnect events carrying
 * the endpoint string.
 */
namespace CvRTCClient
{
    using System.Net;
    using System.Collections.Generic;

    #region delegate
    public delegate void ClientEventHandler(string endPoint);
    #endregion

    public interface IRTCClient
    {
        //Attributes
        bool AutoReconnect { get; set; }

        //Methods
        void Send(string controller, string method, params object[] data);
        void Disconnect();
        event ClientEventHandler OnDisconnected;
        event ClientEventHandler OnConnected;
        ICredentials Credentials { get; set; }
        Dictionary<string, string> QueryString { get; }
        /// <summary>
        /// QueryString and Headers have getters only, so callers fill these dictionaries in place
        /// rather than replacing them.
        /// </summary>
        Dictionary<string, string> Headers { get; }
        HttpStatusCode ConnectStatus { get; set; }
        void Connect(string name);
    }
}
