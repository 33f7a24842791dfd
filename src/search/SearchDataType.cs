namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Values of the DATA_TYPE field: 1 a file and 2 an email (BuildDataTypeFilter reads them so), 4 a folder
    /// (BaseCollectFileParser writes it); an email stub is stored as an email, with CVSTUB 1 (ExchIdxStubCopyReparation).
    /// </summary>
    public enum SearchDataType
    {
        FILE = 1,
        EMAIL = 2,
        EMAIL_STUB = 2,
        FILE_STUB = 3,
        CONVERSATION = 4,
        FOLDER = 4
    }
}
