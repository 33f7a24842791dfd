/*
 * Numbers cloud instance kinds explicitly as 5, 6 and 20, so 0 has no name.
 */
namespace CvEntitiesMsg
{
    public enum CloudAppsInstanceType
    {
        AzureBlob = 5,
        AmazonS3 = 6,
        GoogleCloud = 20
    }
}
