/*
 * Starts the program once for the "host" test collection and stops it through Dispose when the
 * collection ends. Between those, it gives tests helpers to call the program over HTTP on the
 * loopback WebServicePort from the settings. Send posts XML with an optional Authtoken header.
 * Post adds the admin token and fails the test on any status but 200. Zip polls for a user's
 * download zip under the restore folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
        /// <summary>
        /// The same value TestSettings writes as WebServiceAuthtoken.
        /// </summary>
        public const string Admin = "QSDK tok-admin-1";
        private static readonly HttpClient client = new HttpClient();
        private readonly WebServiceHost host;

        public TestHost()
        {
            // Reading Folder is what writes and loads the settings, so it must come before
            // Program.Start reads them.
            Assert.NotNull(TestSettings.Folder);
            host = Program.Start();
        }

        public static HttpResponseMessage Send(string path, string token, string xml)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post,
                "http://127.0.0.1:" + dmConf.GetSetting("WebServicePort", "") + path);
            // A null token sends no Authtoken header at all.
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

        /// <summary>The entries (name, text) of the zip the zip program writes for the user's download, once it is written.</summary>
        public static Dictionary<string, string> Zip(string userGuid, string downloadId)
        {
            // Up to 101 attempts 100 ms apart, about 10 seconds; the last failure escapes and
            // fails the test.
            for (int i = 0; ; i++)
                try
                {
                    using (ZipArchive zip = ZipFile.OpenRead(dmConf.getRestoreFolderPath() + "\\" + userGuid + "\\" + downloadId + ".zip"))
                        return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
                }
                catch (Exception) when (i < 100)
                {
                    System.Threading.Thread.Sleep(100);
                }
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
