/*
 * Checks the start's routing with a temporary /Test/Echo route, which answers the caller's user
 * name joined to the request's text. The test then calls it with good and bad tokens, paths and
 * bodies.
 */
using System.Net;
using System.Xml.Serialization;
using com.pelvevel.biz.host;
using Xunit;

namespace BackEnd.Tests
{
    public class EchoReq
    {
        [XmlAttribute] public string text;
    }

    [Collection("host")]
    public class StartTests
    {
        [Fact]
        public void StartServesRoutesToSignedInCallersOnly()
        {
            Routes.Table["/Test/Echo"] = Route.Of<EchoReq>((context, req) => new EchoReq { text = context.User.userName + ":" + req.text });
            try
            {
                Assert.Equal("<EchoReq text=\"admin:hello\" />", TestHost.Post("/Test/Echo", "<EchoReq text=\"hello\" />"));
                Assert.Equal(HttpStatusCode.Unauthorized, TestHost.Send("/Test/Echo", "QSDK no-such-token", "<EchoReq />").StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, TestHost.Send("/Test/NoSuchJob", TestHost.Admin, "<EchoReq />").StatusCode);
                // A body whose root is not EchoReq is expected to come back as 500.
                Assert.Equal(HttpStatusCode.InternalServerError, TestHost.Send("/Test/Echo", TestHost.Admin, "<Other />").StatusCode);
            }
            finally
            {
                // Routes.Table is shared by every test on the host, so the route is removed even
                // when an assertion fails.
                Routes.Table.Remove("/Test/Echo");
            }
        }
    }
}
