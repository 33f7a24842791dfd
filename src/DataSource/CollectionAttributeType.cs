namespace com.pelvevel.biz.DataSource
{
    public enum CollectionAttributeType
    {
        BACKUP_WORKFLOW,
        RMC_PROVIDER,
        INDEX_WORKFLOW,
        UNIQUE_IDENTI_FIER_COL
    }
}
