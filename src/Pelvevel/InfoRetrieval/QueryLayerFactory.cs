using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Hands out query layers. Every provider, layer type and mode the callers name speaks the same
    /// HTTP API of the index server, so none of them changes the layer.
    /// </summary>
    public static class QueryLayerFactory
    {
        public static IQueryLayer GetQueryLayer(Enum provider, QueryLayerType type)
        {
            return GetQueryLayer(provider, type, false, false);
        }

        public static IQueryLayer GetQueryLayer(Enum provider, QueryLayerType type, bool isCloud, bool isV2Schema)
        {
            return new SolrQueryLayer();
        }

        public static IQueryLayer GetExportLayer(Enum provider, ExportType type, IQueryLayer baseLayer)
        {
            return new SolrQueryLayer((SolrQueryLayer)baseLayer, type);
        }
    }
}
