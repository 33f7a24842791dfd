/*
 * Numbers agent application ids explicitly, from 106 to 200116.
 */
namespace CvEntitiesMsg
{
    public enum EAgentAppIds
    {
        EVMANDROIDAPPAGENT = 106,
        EGoogleCloudAppAgent = 200104,
        EAmazonCloudAppAgent = 200105,
        EAzureCloudAppAgent = 200116
    }
}
