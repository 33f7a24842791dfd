namespace com.pelvevel.biz.Ediscovery
{
    // Names of the asset and data source properties e-discovery reads: the asset properties are the fields of the client records, the tags are data source properties.
    public static class EDiscoveryConstants
    {
        public const string PROPERTY_NAME = EdiscoveryHelper.FIELD_NAME;
        public const string PROPERTY_DNSHOSTNAME = EdiscoveryHelper.FIELD_DNS_HOSTNAME;
        public const string PROPERTY_COUNTRYCODE = EdiscoveryHelper.FIELD_LDAP_COUNTRY_CODE;
        public const string PROPERTY_OS = EdiscoveryHelper.FIELD_LDAP_OS;
        public const string PROPERTY_DOMAINNAME = EdiscoveryHelper.FIELD_LDAP_DOMAIN;
        public const string PROPERTY_IP = EdiscoveryHelper.FIELD_IP_ADDRESS;
        public const string PROPERTY_CLIENTID = EdiscoveryHelper.FIELD_CLIENT_ID;

        public const string TAG_CONTENT_ID = "contentid";
        public const string TAG_USER_NAME = EdiscoveryHelper.PROPERTY_USER_NAME;
        public const string TAG_PROPERTY_CLIENTID = "clientid";
        public const string TAG_DC_PLAN_ID = "dcplanid";

        public static class EdiscoveryConstants
        {
            public const string NAME_GLOBAL_DS_PATTERN = "EDiscoveryGlobal_federated";
            public const string NAME_SPECIFIC_DS_PATTERN = "Ediscovery_{0}";
            public const string TAG_IMPORT_SETTINGS = "importSettings";
            // Prefix of the service user EDiscoveryUser creates for a client.
            public const string CVD_APPUSER_NAME_PREFIX = "EDiscoveryUser_";
        }
    }
}
