// Stand-in for the management server's user-preference names.
namespace DM2WebDB
{
    public enum EDMUserPreference
    {
        index,
        exchange,
        advSearch,
        mrlIndexServerCloudId,
        indexServerCloudId,
        defaultAdvSearchGroup,
        system,
        userName,
        password,
        EnduserBaseOnBasedSecurity,
        CI_IndexingSet,
        AdministratorPassword,
        IndexServer,
        GlobalIndexServers,
        CS_DEFAULT_POLICY_ID,
        EndUserSpecialCriteria,
        FACET_DATE,
        FACET_SIZE,
        FACET_CLIENT,
        FACET_FILTER,
        FACET_SENDER,
        FACET_CUSTODIANS,
        FACET_FOLDER_PATH,
        EDM_MYEMAILS_DEFAULT_VIEW,
        ALTERNATE_RESTORE_PASSWORD,
        ALTERNATE_RESTORE_USERNAME,
        ALTERNATE_RESTORE_LOCATION,
        MAXUSERQUERIES,
        MaxNoOfReviewset
    }
}
