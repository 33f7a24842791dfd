namespace AppMsg
{
    public enum MetaDataComponents
    {
        APPID,
        BACKUPTIME,
        CACHING_TIME,
        CISTATE,
        CI_URL,
        CONTENTID,
        DATE_DELETED,
        DELETION_SEED,
        EXPIRY_DATE,
        EXTRACTING_AT,
        FILE_ACCESSEDTIME,
        FILE_CHANGE_TIME,
        FILE_CREATEDTIME,
        FILE_FOLDER,
        FILE_FOLDER_SORT,
        FILE_NAME,
        FILE_NAME_STRING,
        MODIFIEDTIME,
        PARENT_GUID,
        TRANS_CLIENT_ID,
        VTIME_SEC
    }
}
