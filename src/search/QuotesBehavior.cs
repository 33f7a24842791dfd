/*
 * Declares search enums for quoting behavior, preview content mode, preview client, and index
 * gateway lookup operations.
 */
namespace com.pelvevel.biz.search
{ 
    /// <summary>
    /// AlwaysEnclose is 0, so it is what an unset field of this type holds.
    /// </summary>
    internal enum QuotesBehavior
    {
        AlwaysEnclose, Never, AsNeeded
    };

     // location on results documents where the snippet should be retrieved.
     public enum PreviewContentMode
     {        
         Ignore,        
         XML,       
         HTML,        
         REDACTION
     };

     public enum PreviewClient
     {
         WebClientRich,       
         WebClientBookmark,        
         WebConsole,      
         Outlook
     };

     /// <summary>
     /// Ordinals follow declaration order, from GET_SUBCLIENT_APPTYPE_ID 0 to
     /// GET_DATASOURCES_BY_SUBCLIENTID 3.
     /// </summary>
     public enum IndexGatewayOperationType
     {
         GET_SUBCLIENT_APPTYPE_ID,
         GET_SUBCLIENT_DATASOURCE_ID,
         GET_SUBCLIENT_BACKUP_SET_ID,
         GET_DATASOURCES_BY_SUBCLIENTID
     }
}
