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

        /// <summary>The apps the user sees (own and public), or the one the app id names.</summary>
        public AppMsg.StoreAppListResp GetCVApps(int userId, int appId)
        {
            return new AppMsg.StoreAppListResp { apps = WebDbStore.Select("storeApp").Where(r => Visible(r, userId) && (appId == 0 || WebDbStore.Int(r, "id") == appId)).Select(App).ToList() };
        }

        /// <summary>Keeps the app of the request as the user's: without an id under the next app id, else in place of the user's app
        /// of that id (another's app is refused: null); answers the app kept.</summary>
        public AppMsg.StoreApp SetCVApp(int userId, AppMsg.StoreAppReq req)
        {
            AppMsg.StoreApp app = req.app ?? new AppMsg.StoreApp();
            if (app.appId != 0 && WebDbStore.Delete("storeApp", "id", app.appId, "ownerId", userId) == 0)
                return null;
            app.appId = app.appId != 0 ? app.appId : WebDbStore.NewId("storeApp", "id");
            WebDbStore.Insert("storeApp", "id", app.appId, "ownerId", userId, "isPublic", app.isPublic ? 1 : 0, "quickAccess", app.quickAccess ? 1 : 0, "xml", WebDbStore.ToXml(app));
            return app;
        }

        public AppMsg.GenericResp DeleteCVApp(int userId, int appId)
        {
            int deleted = WebDbStore.Delete("storeApp", "id", appId, "ownerId", userId);
            return new AppMsg.GenericResp { errorCode = deleted > 0 ? 0 : 2, errorMessage = deleted > 0 ? string.Empty : "No app " + appId + " of the user" };
        }
    }
}
