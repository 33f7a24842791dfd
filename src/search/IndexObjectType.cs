namespace com.pelvevel.biz.search
{
    /// <summary>
    /// DATA_TYPE and ObjectType values the SharePoint and NFS criteria filter on; a browse level is a folder.
    /// </summary>
    public enum IndexObjectType
    {
        DT_FILE = 1,
        DT_FOLDER = 2,
        DT_SPITEM = 3,
        DT_SPSITE = 4,
        eBrowse = DT_FOLDER
    }
}
