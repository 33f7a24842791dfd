using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    // Helpers of the e-discovery classes: names usable as data source names, and reading search replies.
    public class EDiscoveryUtilities
    {
        private static readonly Regex SPECIAL_CHARACTERS = new Regex("[^A-Za-z0-9_]");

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
    }
}
