/*
 * Declares one package type, CV_EDISCOVERY_AGENT, equal to 0.
 */
namespace DM2ClientCoreMsg
{
    public enum CvGxpackageType
    {
        CV_EDISCOVERY_AGENT = 0
    }
}
