namespace com.pelvevel.biz.DataSource
{
    // Bits of the collection request's attribute, beside SeaConstants.CollectionInfoAttribute's 0x01-0x20.
    public enum CollectionAttributeType
    {
        BACKUP_WORKFLOW = 0x0040,
        RMC_PROVIDER = 0x0080,
        INDEX_WORKFLOW = 0x0100,
        UNIQUE_IDENTI_FIER_COL = 0x0200
    }
}
