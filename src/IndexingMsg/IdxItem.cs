/*
 * Indexed item with five optional payloads, two of them FSItem; only fsItem and metaData have
 * is...Set bools.
 */
namespace IndexingMsg
{
    public class IdxItem
    {
        public FSItem fsItem;
        public IdxMetadataMsg.IdxMetaData metaData;
        public VirtualMachineItem vmItem;
        public CloudPaaSItem cloudPaasItem;
        public FSItem fsExtentItem;
        public bool isfsItemSet, ismetaDataSet;
    }
}
