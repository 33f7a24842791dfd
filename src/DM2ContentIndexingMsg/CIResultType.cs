namespace DM2ContentIndexingMsg
{
    // A result type has several names: the search criteria ask for ALL and SUCCESS, SearchWrapper checks the
    // CIState names and SearchImpl.GetCIState the CI_RESULT names of the same request (GetCIResultReq).
    public enum CIResultType
    {
        ALL,
        CIStateAll = ALL,
        CIStateFailed,
        CIStateSkipped,
        CIStateSuccess,
        CI_RESULT_ALL = ALL,
        CI_RESULT_FAILURE = CIStateFailed,
        CI_RESULT_SKIP = CIStateSkipped,
        CI_RESULT_SUCCESS = CIStateSuccess,
        EMAILITEM,
        EMAILSTUB,
        FILEITEM,
        NA,
        SUCCESS = CIStateSuccess
    }
}
