/*
 * Subscription fields: two long counters and four strings.
 */
namespace IdxMetadataMsg
{
    public class AzureADSubscribedSKUData
    {
        public long capabilityStatus, consumedUnits;
        public string appliesTo, id, prepaidUnits, skuPartNr;
    }
}
