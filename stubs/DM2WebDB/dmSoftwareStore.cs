// Stand-in for the management server's software-store tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSoftwareStore
    {
        // Store apps are storeApp rows: id, ownerId, isPublic, quickAccess, xml (the app as set).
        private static AppMsg.StoreApp App(Dictionary<string, string> row)
        {
            AppMsg.StoreApp app = new AppMsg.StoreApp();
            DbHelper.CopyFrom(WebDbStore.Str(row, "xml"), app);
            return app;
        }

        private static bool Visible(Dictionary<string, string> row, int userId)
        {
            return WebDbStore.Int(row, "isPublic") != 0 || WebDbStore.Int(row, "ownerId") == userId;
        }

        public AppMsg.GetAllToolsResp GetQuickAccessTools(int userId, int showPublic)
        {
            return new AppMsg.GetAllToolsResp
            {
                toolsList = WebDbStore.Select("storeApp", "quickAccess", 1).Where(r => showPublic != 0 ? Visible(r, userId) : WebDbStore.Int(r, "ownerId") == userId).Select(App).ToList()
            };
        }

        public AppMsg.DCSaveLookupEntityResp GetStoreCategories()
        {
            return new AppMsg.DCSaveLookupEntityResp();
        }

        public AppMsg.StoreAppListResp GetCVApps(int userId, int appId)
        {
            return new AppMsg.StoreAppListResp();
        }

        /// <summary>Keeps the app of the request as the user's (next app id); answers the app.</summary>
        public AppMsg.StoreApp SetCVApp(int userId, AppMsg.StoreAppReq req)
        {
            string xml = WebDbStore.ToXml(req);
            WebDbStore.Insert("storeApp", "ownerId", userId, "isPublic", 0, "quickAccess", 0, "xml", xml.Replace("StoreAppReq", "StoreApp"));
            return new AppMsg.StoreApp();
        }

        public AppMsg.GenericResp DeleteCVApp(int userId, int appId)
        {
            int deleted = WebDbStore.Delete("storeApp", "id", appId, "ownerId", userId);
            return new AppMsg.GenericResp { errorCode = deleted > 0 ? 0 : 2, errorMessage = deleted > 0 ? string.Empty : "No app " + appId + " of the user" };
        }
    }
}
