using System;
using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>The query layer's paged calls with the offset a search request carries (a long).</summary>
    public static class QueryLayerCalls
    {
        public static CVSearchResp Execute(this IQueryLayer layer, string query, ulong rows, long offset) => layer.Execute(query, rows, (ulong)offset);

        public static dynamic Execute(this IQueryLayer layer, Enum requestType, string query, ulong rows, long offset) => layer.Execute(requestType, query, rows, (ulong)offset);

        public static CVStream Export(this IQueryLayer layer, string query, ulong rows, long offset, ExportResultsInput exportInput) => layer.Export(query, rows, (ulong)offset, exportInput);
    }
}
