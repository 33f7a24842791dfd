// Stand-in for the management server's web-console setting names.
namespace DM2WebDB
{
    public enum EDMSetting
    {
        DisableBrowse,
        DisableMyContents,
        DisableSearch,
        EndUserBasedSecurity,
        HideFileAdvanceTab,
        HideEmailAdvanceTab,
        DefaultSearchTabToShow,
        SwitchReviewSetOnItemAdd,
        MaxNumResultSets,
        MaxNumQueries,
        NumResultsPerPageInResSet,
        NumResultsPerPageInSearchRes,
        EmailExportToPST,
        EnableDocHighlight,
        Enable_Endusersp_Criteria,
        SOLR_FACET_QUERY_ENABLED,
        RestoreOffsetSyncOption,
        RepoPushTagValuesInSolr,
        RsDataSourceCreateRenameEnabled
    }
}
