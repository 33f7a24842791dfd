using System.Collections.Generic;
using com.pelvevel.biz.Ediscovery;
using CV.WebServer.Services;
using DM2WebDB.CommServ;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        private static EDiscoverySvc Svc(WebRequestContext c)
        {
            EDiscoverySvc svc = new EDiscoverySvc(new CvEntitiesMsg.UserEntity { userId = c.User.userId, userName = c.User.userName, userGUID = c.User.userGuid }, 0);
            svc.SubmitCreatePseudoClient += EDiscoveryEvents.CreatePseudoClient;
            svc.SubmitCreateUser += EDiscoveryEvents.CreateUser;
            svc.DeleteUser += EDiscoveryEvents.DeleteUser;
            svc.ConfigureEdge += EDiscoveryEvents.ConfigureEdge;
            svc.GetPlanDetail += EDiscoveryEvents.GetPlanDetail;
            svc.DeleteBackupSet += EDiscoveryEvents.DeleteBackupSet;
            return svc;
        }

        private static Dictionary<string, Route> EDiscovery() => new Dictionary<string, Route>
        {
            { "/EDiscoverySvc/GetEDiscoveryClients", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClients(r.subType)) },
            { "/EDiscoverySvc/GetEDiscoveryClientProperties", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClientProperties(r.clientId, r.detailedInfo)) },
            { "/EDiscoverySvc/GetEDiscoveryClientProperties_wpr", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClientProperties_wpr(r.clientId, r.detailedInfo)) },
            { "/EDiscoverySvc/CreateEdiscoveryClient", Route.Of<AppMsg.CreatePseudoClientRequest>((c, r) => Svc(c).CreateEdiscoveryClient(r)) },
            { "/EDiscoverySvc/EDiscoveryDeleteClient", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).EDiscoveryDeleteClient(r.clientId)) },
        };
    }
}
