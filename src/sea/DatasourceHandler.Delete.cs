namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>Deletes the data source (its core looked up, forced), as the other callers ask.</summary>
        public DM2ContentIndexingMsg.Error DeleteDatasource(int userId, int datasourceId)
        {
            return this.DeleteDatasource(userId, datasourceId, 0, true);
        }
    }
}
