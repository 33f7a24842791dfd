/*
 * Pairs int core and data source ids with one CVSchema.
 */
namespace DM2ContentIndexingMsg
{
    public class ManageSchemaReq
    {
        public int coreId;
        public int datasourceId;
        public CVSchema schema;
    }
}
