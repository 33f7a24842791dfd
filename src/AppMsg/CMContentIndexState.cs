namespace AppMsg
{
    // CI_STATUS value of items whose content is indexed (as Pelvevel.InfoRetrieval.Constants.SearchCIStatus.CI_STATE_SUCCESS).
    public enum CMContentIndexState
    {
        FOUND = 1
    }
}
