using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Serialization;
using com.pelvevel.biz.host;
using DM2WebLib;
using DM2WebLib.Utils;
using Xunit;

namespace BackEnd.Tests
{
    public class EchoReq
    {
        [XmlAttribute] public string text;
    }

    public class StartTests
    {
        private static readonly HttpClient client = new HttpClient();

        private static HttpResponseMessage Post(string path, string token, string xml)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post,
                "http://127.0.0.1:" + dmConf.GetSetting("WebServicePort", "") + path);
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authtoken", token);
            request.Content = new StringContent(xml, Encoding.UTF8, "text/xml");
            return client.Send(request);
        }

        [Fact]
        public void StartServesRoutesToSignedInCallersOnly()
        {
            Assert.NotNull(TestSettings.Folder);
            Routes.Table["/Test/Echo"] = Route.Of<EchoReq>((context, req) => new EchoReq { text = context.User.userName + ":" + req.text });
            using (Program.Start())
            {
                HttpResponseMessage ok = Post("/Test/Echo", "QSDK tok-admin-1", "<EchoReq text=\"hello\" />");
                Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                Assert.Equal("<EchoReq text=\"admin:hello\" />", ok.Content.ReadAsStringAsync().Result);

                Assert.Equal(HttpStatusCode.Unauthorized, Post("/Test/Echo", "QSDK no-such-token", "<EchoReq />").StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, Post("/Test/NoSuchJob", "QSDK tok-admin-1", "<EchoReq />").StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, Post("/Test/Echo", "QSDK tok-admin-1", "<Other />").StatusCode);
            }
            Routes.Table.Remove("/Test/Echo");
        }

        [Fact]
        public void LoggerWritesOnlyLinesAtOrBelowItsLevel()
        {
            Assert.NotNull(TestSettings.Folder);
            EvDebugDM2Wrapper logger = LogUtil.getLogger("LevelTest");
            logger.DebugLvl("LevelTest:Run", 5, "kept {0}", 1);
            logger.DebugLvl("LevelTest:Run", 6, "dropped {0}", 2);
            logger.logException("LevelTest:Run", new InvalidOperationException("boom"));
            string log = File.ReadAllText(Path.Combine(TestSettings.Folder, "logs", "LevelTest.log"));
            Assert.Contains(" 5 LevelTest:Run kept 1", log);
            Assert.DoesNotContain("dropped", log);
            Assert.Contains("EXCEPTION: System.InvalidOperationException: boom", log);
        }
    }
}
