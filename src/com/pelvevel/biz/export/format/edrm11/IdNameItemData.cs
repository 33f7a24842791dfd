/*
 * Id/name pair written as XML attributes, with a lookup that fills Name for client ids. For the
 * ClientItem type, convertToObject builds a new pair, loads the user's client list from the DM2
 * cache or, on a miss, from DataServiceImpl (caching it per user), builds a two-way id/name map on
 * the calling instance, and takes the name for the id.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using global::com.pelvevel.biz.dataService;
    using DM2ContentIndexingDataContract;
    using DM2ContentIndexingMsg;
    using DM2WebLib;
    using DM2Cache = DM2WebLib.DM2Cache;
    using ClientItem = DM2ContentIndexingMsg.ClientItem;
    public class IdNameItemData
    {
        /// <summary>
        /// Filled by InitializeClient on the instance convertToObject is called on, not on the
        /// object it returns; it stays null when a load fails on a fresh instance.
        /// </summary>
        protected BiDirectionalCollection<int, String> clientItemMap;
        [XmlAttribute(AttributeName = "Id")]
        public int Id { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        internal void InitializeClient(String userId)
        {
            String functionName = "IdNameItemData:InitializeClient";
            DataServiceImpl service = new DataServiceImpl();
            List<ClientItem> list;
            // A cached value is used only when it really is a List<ClientItem>; anything else
            // counts as a miss.
            Object listOfClientsObj = DM2Cache.CacheImpl.Get("CLIENT_ITEM_LIST", userId);
            if(listOfClientsObj!=null && listOfClientsObj is List<ClientItem>)
            {
                list = (List<ClientItem>)listOfClientsObj;
            }
            else { 
            DataServiceResp resp = service.GetData(createDataServiceReq(userId));
            if (resp != null && resp.errList != null && resp.errList.Count == 0)
            {
                    // A blank user id still gets the fetched list, but nothing is cached, so every
                    // such call goes back to the data service.
                    if (!String.IsNullOrWhiteSpace(userId))
                    {
                        DM2Cache.CacheImpl.AddToCustomEntity("CLIENT_ITEM_LIST", resp.listOfClient, userId);
                    }
                    list = resp.listOfClient;
            }
            else
            {
                    // Errors are printed only when a response came back; in either case the method
                    // returns without touching clientItemMap.
                    if (resp != null)
                    {
                        global::com.pelvevel.biz.export.AppTypeMapping.printError(resp.errList, functionName);
                    }
                return;
            }
            }
            // The map is rebuilt from scratch on each call, so repeated lookups repeat the cache
            // or service read.
            clientItemMap = new BiDirectionalCollection<int, String>();
            foreach (var client in list)
            {
                clientItemMap.Add((int)client.id,client.name);
            }

        }
        private DataServiceReq createDataServiceReq(String userGuid)
        {
            DataServiceReq req = new DataServiceReq();
            req.ccn = 3;
            List<String> classList = new List<string>();
            classList.Add("ClientItem");
            req.className = classList;
            req.userGuid = userGuid;

            return req;
        }
        /// <summary>
        /// The returned object always has Id set. Name stays null when the type is not ClientItem,
        /// when the client list could not be loaded, or when the id is not in it. The type is
        /// matched by its full name string.
        /// </summary>
        internal IdNameItemData convertToObject(int Id, String userId,Type type)
        {
            IdNameItemData itemData = new IdNameItemData();
            itemData.Id = Id;
            if(type.FullName == "DM2ContentIndexingMsg.ClientItem")
            {
                InitializeClient(userId);
                if(clientItemMap != null)
                {
                    var out_value = clientItemMap.FindByKey(Id);
                    if(out_value != null && out_value.Count > 0)
                    {
                        // FindByKey can yield several pairs; the first one's value is used.
                        itemData.Name = out_value[0].Value;
                    }
                }
            }
            return itemData;
        }
    }

}
