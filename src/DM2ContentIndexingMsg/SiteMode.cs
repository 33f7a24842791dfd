namespace DM2ContentIndexingMsg
{
    public enum SiteMode
    {
        Browse,
        // The spellings of one mode are one value (compliance: IndexServerImpl.GetRolesApplicableForSearch checks Compliance,
        // requests name COMPLIANCE; end user: EndUserSitePreferenceImpl names ENDUSER, UserPreferences EndUser,
        // BaseSearchCriteria END_USER; e-discovery). The members after them keep their values.
        // End user 1 and SearchAdmin 2: AdminPreference.initializeViewIds reads the end user view as 1 and the
        // compliance view as 2, UserPreferences reads them as EndUser and SearchAdmin.
        ENDUSER,
        EndUser = ENDUSER,
        SearchAdmin,
        COMPLIANCE,
        NotSpecified,
        WebConsole = NotSpecified + 2,
        @default,
        @public,
        ADMIN,
        ADMIN_SINGLE_DOWNLOAD_ALL_SELECTED_ITEMS,
        ADMIN_SINGLE_USER_MODE,
        Adv,
        Alerts,
        CLOUD,
        // SearchImpl asks GetSearchCriteria for DM_COMMON (CI results, job counts), which builds the Solr criteria of COMPLIANCE.
        // Declared here because with this order ToString writes Compliance and EndUser on this runtime; .NET does not promise
        // which name ToString writes for equal values, so another order or runtime may write another.
        DM_COMMON = COMPLIANCE,
        Compliance = COMPLIANCE,
        COMPLIANCESEARCH = CLOUD + 2,
        CS,
        DASHBOARD,
        DataSource,
        DEFAULT,
        DISCOVERY,
        eCIAPISITE = DISCOVERY + 2,
        eDiscovery,
        EDiscovery = eDiscovery,
        empty = eDiscovery + 2,
        END_USER = ENDUSER,
        EXCHANGE = empty + 2,
        INDIVIDUAL,
        INVALID,
        METRICS,
        MODE_WEC,
        NONE,
        PRIMARY,
        search,
        Search,
        SearchOptions,
        SITEMODE_INTERNAL,
        STANDARD,
        UNKNOWN,
        user
    }
}
