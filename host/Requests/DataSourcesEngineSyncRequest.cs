namespace com.pelvevel.biz.host
{
    /// <summary>The argument of the periodic syncs: the index server's client id where the sync is per index server (none for the others).</summary>
    public class DataSourcesEngineSyncRequest
    {
        public int indexServerClientId;
    }
}
