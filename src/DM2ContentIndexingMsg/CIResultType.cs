namespace DM2ContentIndexingMsg
{
    public enum CIResultType
    {
        ALL,
        CIStateAll,
        CIStateFailed,
        CIStateSkipped,
        CIStateSuccess,
        CI_RESULT_ALL,
        CI_RESULT_FAILURE,
        CI_RESULT_SKIP,
        CI_RESULT_SUCCESS,
        EMAILITEM,
        EMAILSTUB,
        FILEITEM,
        NA,
        SUCCESS
    }
}
