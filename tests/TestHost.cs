using System;
using System.Net;
using System.Net.Http;
using System.Text;
using com.pelvevel.biz.host;
using DM2WebLib;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The program's start, once for the tests that call its routes.</summary>
    public class TestHost : IDisposable
    {
        public const string Admin = "QSDK tok-admin-1";
        private static readonly HttpClient client = new HttpClient();
        private readonly WebServiceHost host;

        public TestHost()
        {
            Assert.NotNull(TestSettings.Folder);
            host = Program.Start();
        }

        public static HttpResponseMessage Send(string path, string token, string xml)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post,
                "http://127.0.0.1:" + dmConf.GetSetting("WebServicePort", "") + path);
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authtoken", token);
            request.Content = new StringContent(xml, Encoding.UTF8, "text/xml");
            return client.Send(request);
        }

        /// <summary>Posts as the admin and returns the response body; the call must succeed.</summary>
        public static string Post(string path, string xml)
        {
            HttpResponseMessage response = Send(path, Admin, xml);
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return body;
        }

        public void Dispose()
        {
            host.Dispose();
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<TestHost>
    {
    }
}
