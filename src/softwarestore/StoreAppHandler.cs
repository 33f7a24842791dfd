/*
 * Serves software-store requests for the user carried in a RequestData: quick-access tools, store
 * categories, and listing, saving and deleting apps. Each call creates a fresh dmSoftwareStore and
 * passes requestData.userEntity.userId wherever the store needs a user. A null result is logged at
 * debug level 1, and the store's response is returned unchanged. The quick-access and category
 * calls let store exceptions escape, while the three app methods catch and log them and return
 * null. Callers must therefore treat null as failure and must set requestData with a non-null
 * userEntity first.
 */
using AppMsg;
using com.pelvevel.biz.legacy;
using CvEntitiesMsg;
using DM2WebDB;
using DM2WebDB.SoftwareStore;
using System;

namespace com.pelvevel.biz.softwarestore
{
    public class StoreAppHandler
    {
        /// <summary>
        /// Every method except GetStoreCategories dereferences requestData.userEntity, so a null
        /// here fails on the first user-scoped call.
        /// </summary>
        public RequestData requestData;

        public StoreAppHandler(RequestData requestData)
        {
            this.requestData = requestData;
        }

        public GetAllToolsResp GetQuickAccessTools(bool showPublic)
        {
            // The boolean is sent to the store as an integer: true becomes 1 and false becomes 0.
            GetAllToolsResp resp = new dmSoftwareStore().GetQuickAccessTools(requestData.userEntity.userId, showPublic ? 1 : 0);
            if (resp != null)
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(GetQuickAccessTools), 1, "Total number of quick access tools found: [{0}]", resp.toolsList != null ? resp.toolsList.Count : 0);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(GetQuickAccessTools), 1, "Failed to get quick access tools response");
            }
            return resp;
        }

        public DCSaveLookupEntityResp GetStoreCategories()
        {
            DCSaveLookupEntityResp resp = new dmSoftwareStore().GetStoreCategories();
            if (resp == null)
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(GetStoreCategories), 1, "Failed to get Store Categories response");
            }
            return resp;
        }

        public StoreAppListResp GetCVApps(int appId = 0)
        {
            StoreAppListResp resp = null;
            try
            {
                // appId defaults to 0 and is passed through unchanged with the user id.
                resp = new dmSoftwareStore().GetCVApps(requestData.userEntity.userId, appId);
                if (resp == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(GetCVApps), 1, "Failed to get CVApps");
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so resp stays null and the caller sees
                // the same null as a store-side failure.
                GlobalInitializer.getLogger().logException(nameof(StoreAppHandler) + "::" + nameof(GetCVApps), e);
            }
            return resp;
        }

        public StoreApp SetCVApp(StoreAppReq storeAppReq)
        {
            StoreApp resp = null;
            try
            {
                resp = new dmSoftwareStore().SetCVApp(requestData.userEntity.userId, storeAppReq);
                if (resp == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(SetCVApp), 1, "Failed to save app..");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(nameof(StoreAppHandler) + "::" + nameof(SetCVApp), e);
            }
            return resp;
        }

        public GenericResp DeleteCVApp(int appId)
        {
            GenericResp resp = null;
            try
            {
                resp = new dmSoftwareStore().DeleteCVApp(requestData.userEntity.userId, appId);
                if (resp == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(StoreAppHandler) + "::" + nameof(DeleteCVApp), 1, "Failed to delete app..");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(nameof(StoreAppHandler) + "::" + nameof(DeleteCVApp), e);
            }
            return resp;
        }
    }

    /// <summary>
    /// Per-request context; in this file only userEntity is read, and the other properties are just
    /// carried along.
    /// </summary>
    public class RequestData
    {
        public UserEntity userEntity { get; set; }

        public string token { get; set; }

        public int localId { get; set; }

        public string command { get; set; }

        public string subcommand { get; set; }
    }
}
