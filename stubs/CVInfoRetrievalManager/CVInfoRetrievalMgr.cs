// Stand-in for the info-retrieval manager library: only its debug levels are used.
namespace CVInfoRetrievalManager
{
    public static class CVInfoRetrievalMgr
    {
        public enum DebugLevel
        {
            Debug_2 = 2
        }
    }
}
