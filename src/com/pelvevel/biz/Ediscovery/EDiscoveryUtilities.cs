using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    // Helpers of the e-discovery classes: names usable as data source names, and reading search replies.
    public class EDiscoveryUtilities
    {
        private static readonly Regex SPECIAL_CHARACTERS = new Regex("[^A-Za-z0-9_]");

        // Asset properties an inventory record carries, as EDiscoverySvc writes them.
        private static readonly string[] ASSET_PROPERTIES =
        {
            EDiscoveryConstants.PROPERTY_NAME, EDiscoveryConstants.PROPERTY_DNSHOSTNAME, EDiscoveryConstants.PROPERTY_COUNTRYCODE, EDiscoveryConstants.PROPERTY_OS,
            EDiscoveryConstants.PROPERTY_DOMAINNAME, EDiscoveryConstants.PROPERTY_IP, EDiscoveryConstants.PROPERTY_CLIENTID
        };

        // Permission ids of data cube entities, kept apart from the generic capability ids they are mapped to and from.
        public enum DataCubeEntityPermissions : uint
        {
            DataCubeEntityView = 301,
            DataCubeEntityExecute = 302
        }

        public enum EntitySpecificPermissions : uint
        {
            EntityPermissionEdit = 303,
            EntityPermissionDelete = 304
        }

        public enum DataCubeSearchPermissions : uint
        {
            PerformSearch = 305
        }

        public enum DataCubeInventoryPermissions : uint
        {
            InventoryAdministration = 306
        }

        // Keeps letters, digits and underscores, e.g. "Sales-EU (2)" becomes "SalesEU2".
        public static string RemoveSpecialCharacter(string name)
        {
            return string.IsNullOrEmpty(name) ? name : SPECIAL_CHARACTERS.Replace(name, string.Empty);
        }

        // The client id of the first document of a JSON search reply; 0 when the reply has none.
        public static int GetClientIdFromSearchResponse(string searchResponse)
        {
            if (string.IsNullOrWhiteSpace(searchResponse))
            {
                return 0;
            }
            JToken clientId = JObject.Parse(searchResponse).SelectToken("response.docs[0]." + EdiscoveryHelper.FIELD_CLIENT_ID);
            return clientId != null && int.TryParse(clientId.ToString(), out int id) ? id : 0;
        }

        // One data source asset per record of a JSON search reply of an inventory, with the asset properties the record has.
        public List<ApiMsg.InventoryAsset> GetAssetsFromSearchResponse(string searchResponse)
        {
            JArray docs = JObject.Parse(searchResponse).SelectToken("response.docs") as JArray;
            return docs?.OfType<JObject>().Select(doc => new ApiMsg.InventoryAsset
            {
                name = (string)(doc[EDiscoveryConstants.PROPERTY_NAME] ?? doc[EDiscoveryConstants.PROPERTY_DNSHOSTNAME]),
                assetId = (int?)doc[EDiscoveryConstants.PROPERTY_CLIENTID] ?? 0,
                type = CvEntitiesMsg.EntityType.EntityType_DATASOURCE,
                propertyValues = new AppMsg.NameValueMaps
                {
                    nameValues = ASSET_PROPERTIES.Where(p => doc[p] != null)
                        .Select(p => new AppMsg.NameValueMap { name = p, value = doc[p].ToString() }).ToList()
                }
            }).ToList() ?? new List<ApiMsg.InventoryAsset>();
        }
    }
}
