namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// The kind of change an update request makes.
        /// </summary>
        public enum EdgeOperationName
        {
            Unknown = 0,
            Insert,
            UPDATE,
            UPDATE_ITEM,
            Delete,
            Rename,
            SecurityEdit,
            SOFT_DELETE_ITEM,
            RESTORE_ITEM,
            SCRUB_DELETION,
            DataAgingDeleteOnRetention,
            manage_index
        }
    }
}
