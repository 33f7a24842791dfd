namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Content-indexing state of a document (the CISTATE field).
        /// </summary>
        public enum SearchCIStatus
        {
            CI_STATE_SUCCESS = 1
        }
    }
}
