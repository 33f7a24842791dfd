/*
 * Tenant profile: one sync switch and fifteen strings, with the last sync time kept as text rather
 * than a number.
 */
namespace IdxMetadataMsg
{
    public class AzureADTenantData
    {
        public bool dirSyncEnabled;
        public string businessPhones, city, country, countryLetterCode, lastDirSyncTime, mktNotificationMails, objectType, postalCode, preferredLanguage, secNotificationMails, secNotificationPhones, state, street, techNotificationMails, telephoneNr;
    }
}
