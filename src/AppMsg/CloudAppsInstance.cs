using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Cloud instance with an integer type, general properties, and separate name-value map lists
    /// for Azure, S3 and Google Cloud.
    /// </summary>
    public class CloudAppsInstance
    {
        public int instanceType;
        public GeneralCloudProperties generalCloudProperties;
        public List<NameValueMap> azureInstance;
        public List<NameValueMap> s3Instance;
        public List<NameValueMap> googleCloudInstance;
    }
}
