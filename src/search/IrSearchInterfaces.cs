namespace com.pelvevel.biz.search
{
    using Pelvevel.InfoRetrieval;

    using InfoRetrieval.ValueOperators;

    // Search policy definitions
    #region interfaces

    public interface IAsyncTaskProcessor
    {
        /// <summary>
        /// Checks the request before process runs; process then starts the work, and getStatus and
        /// finish report on it.
        /// </summary>
        void EnsureValidRequest(DM2ContentIndexingMsg.AsyncTaskReq req);

        void process(DM2ContentIndexingMsg.AsyncTaskReq req);

        DM2ContentIndexingMsg.AsyncTaskResp getStatus();

        DM2ContentIndexingMsg.AsyncTaskResp finish();
    }

    public interface ISearchFieldValueXformPolicy
    {
        /// <summary>
        /// Registers a transform per field; GetTransformedValue applies the one registered for that
        /// field.
        /// </summary>
        void AddFieldAction(string field, FieldValueXform transformer);

        ValueOperatorSet GetTransformedValue(string field, ValueOperatorSet inputVal);
    }

    // Standard delegate to transform a given value into another value
    public delegate ValueOperatorSet FieldValueXform(ValueOperatorSet values);

    // Policies to process IR query and results
    internal interface IQueryRefnmtPolicy
    {
        /// <summary>
        /// Each policy takes the query refinement and returns the one to use next, so policies can
        /// be chained.
        /// </summary>
        IRQueryRefinement Apply(IRQueryRefinement qRefn);
    }

    internal interface IResultXformPolicy
    {
        IRResultTransform Apply(IRResultTransform resXform);
    }
    #endregion

    #region Enums

    /// <summary>
    /// Operations that change collected index items; the trailing comments give the item key kind
    /// each uses.
    /// </summary>
    public enum CollectOperation
    {
        None,

        FetchGUID,     // turbolookup hook

        UpdatePath,    // FILE

        ReplaceItems,  // FILEGUIDS/MAILGUIDS

        DeleteItems,   // FileGUIDS/MAILGUIDS

        UpdateUnderNew, // UpdataeUnderNew

        InsertNewItems, // InsertNewItems

        UpdateMetadata,

        InsertExtents,

        UpdateSpecificVersion
    };

    /// <summary>
    /// Edge operation kinds; the queue comments show which ones go through the queue and with what
    /// payload.
    /// </summary>
    public enum EdgeOperationType
    {
        
        CreateGUID,  

        Backup,  

        Update,    

        Delete,   


        PruneDeleted,   //queue(replace item when msga)   
       
        EraseDeleted,   //queue(delete when msga)ms

        Undelete,    //queue(FILEGUIDS/MAILGUIDS+JSON start time, end time)

        RetentionRules,     //queue(replace item when msga)

        UpdateMetadata,    // queue(replace item when msga)

        DeleteProperties,
        
        InsertExtent,
        
        IndexContent,  // content indexing, update with version guid.
        
        Transaction

    }

    /// <summary>
    /// Names the input and output strings of an MD5 hash step.
    /// </summary>
    internal enum MD5HASH
    {
        MD5_INPUT_STRING,
        MD5_OUTPUT_STRING
    }

    #endregion
}
