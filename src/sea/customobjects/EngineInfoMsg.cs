namespace com.pelvevel.biz.sea.customobjects
{
    using DM2ContentIndexingMsg;
    using System.Collections.Generic;

    /// <summary>
    /// Apis to serve the engine info related functionality forwrt the summary page
    /// </summary>
    public class EngineInfoMsg
    {
        /// <summary>
        /// Server url for the engine
        /// </summary>
        public string serverURL { set; get; }

        /// <summary>
        /// Core name of the engine
        /// </summary>
        public string corenamestr { set; get; }

        /// <summary>
        /// Cloud id of the engine
        /// </summary>
        public int cloudId { get; set; }

        /// <summary>
        /// Whether the engine is not reachable
        /// </summary>
        public bool isNotReachable { get; set; }

        /// <summary>
        /// Error response received if the engine is not reachable
        /// </summary>
        public string errorResp { get; set; }

        /// <summary>
        /// List of the objects that engine has 
        /// </summary>
        public List<Dictionary<string, object>> typeObj { get; set; }

        /// <summary>
        /// Collections of the engine with their data source type
        /// </summary>
        public Dictionary<string, SEDSType> cloudCollections { get; set; }
    }
}
