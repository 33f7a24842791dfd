/*
 * Runs one engine's part of a federated search on the index server. InitializeSearchResultsManager
 * comes first: it stores the context and builds the query layer from the context's hosts, and
 * ExecuteSearch reuses both. ExecuteSearch turns each content binding, then each security binding,
 * into a filter query and then runs one page of the query. BinderQuery, GroupQuery and Combine
 * build that filter text, recursing through binders, groups and aux groups and joining strings
 * with the layer's BuildQuery. Caught failures set LastErrorCode and LastErrorMessage and give
 * false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Runs a search's criteria on an index server through the query layer: the raw query or the
    /// keyword is the query, each bound filter group a filter query built from its operators.
    /// </summary>
    public class SolrSearchResultsManager : ISearchResultsManager, ISearchResultsManagerProxy
    {
        /// <summary>
        /// The code Fail sets for every caught failure; a successful search resets it to 0.
        /// </summary>
        private const int SearchFailed = 3002;

        private readonly string instance;
        private readonly QueryProcessingInfo processing;
        private IRContextInfo context;
        private IQueryLayer layer;

        public SolrSearchResultsManager(string instance, QueryProcessingInfo processing)
        {
            this.instance = instance;
            // A null processing info becomes an empty one, so page size, offset and timeout all
            // read as zero.
            this.processing = processing ?? new QueryProcessingInfo();
        }

        public string Name
        {
            // Before initialisation this is the instance alone; afterwards instance "a" with
            // engine "e1" gives "a:e1".
            get { return context == null ? instance : instance + ":" + context.Identifier; }
        }

        public int LastErrorCode { get; private set; }
        public string LastErrorMessage { get; private set; }

        public bool InitializeSearchResultsManager(IRContextInfo context)
        {
            // The context is stored before the layer is built, so Name shows the engine even when
            // initialisation fails.
            this.context = context;
            try
            {
                layer = new SolrQueryLayer();
                layer.Initialize(context.QueryHosts);
                return true;
            }
            catch (SolrServerInitializationFailedException e)
            {
                // Only initialisation failures are caught here; any other exception leaves the
                // method.
                return Fail(e);
            }
        }

        public IRResultCollection ExecuteSearch(IRSearchCriteria criteria)
        {
            try
            {
                layer.Initialize();
                // A zero or negative timeout leaves the layer's own timeout unchanged.
                if (processing.TimeoutInMS > 0)
                {
                    layer.QueryTimeoutInMS = processing.TimeoutInMS;
                }
                // Content bindings go before security ones. Each binding becomes one filter call,
                // even one whose groups build to an empty string.
                foreach (CriteriaGroupBinder binder in criteria.ContentFilterBindings.Concat(criteria.SecurityFilterBindings))
                {
                    layer.BuildQueryFilter(BinderQuery(binder));
                }
                // A raw query on the engine replaces the keyword; a blank or whitespace-only raw
                // query counts as unset.
                string query = !String.IsNullOrWhiteSpace(context.RawQuery) ? context.RawQuery : criteria.keyword;
                // A negative page size is clamped to zero rows, e.g. -5 becomes 0.
                CVSearchResp answer = layer.Execute(query, (ulong)Math.Max(processing.PageSize, 0), processing.ResultOffset);
                CVInfoRetrievalModule.Recorder.Record("Engine {0}: query [{1}] found {2}", Name, query, answer.proccessingInfo.totalHits);
                // Error state is cleared only after a search succeeds, so an earlier failure's
                // code stays visible until then.
                LastErrorCode = 0;
                LastErrorMessage = null;
                return new IRResultCollection
                {
                    IndividualResponse = new ResponsePerEngine
                    {
                        engineid = context.Identifier,
                        enginename = context.HostType,
                        resultItems = answer.searchResult,
                        proccessingInfo = answer.proccessingInfo
                    }
                };
            }
            catch (Exception e)
            {
                // Any exception, from the layer or from reading the answer, is recorded, and the
                // caller gets null.
                Fail(e);
                return null;
            }
        }

        object ISearchResultsManagerProxy.ExecuteSearch(IRSearchCriteria criteria)
        {
            // Explicit implementation, so the proxy returns the same collection typed as object.
            return ExecuteSearch(criteria);
        }

        private bool Fail(Exception e)
        {
            LastErrorCode = SearchFailed;
            LastErrorMessage = e.Message;
            return false;
        }

        private string BinderQuery(CriteriaGroupBinder binder)
        {
            // Groups join by the binding operator and supplementary groups by their own operator,
            // then the two results are joined. An empty side is dropped in Combine.
            string groups = Combine(binder.Groups.Select(GroupQuery), binder.GroupsBindingOperator);
            string supplementary = Combine(binder.SupplementaryCriteria.Select(GroupQuery), binder.SupplementaryGroupBoolOperator);
            return Combine(new[] { groups, supplementary }, binder.SupplementaryGroupBindingOperator);
        }

        /// <summary>
        /// The group's fields joined by its intra-group operator, bound to its aux groups (joined by
        /// the aux set operator) by the aux binding operator.
        /// </summary>
        private string GroupQuery(IRFilterCriteriaGroup group)
        {
            // Fields with a null or empty value set are skipped. Each other field's values become
            // terms through the layer and are joined by that field's value operator.
            IEnumerable<string> fields = group.FieldValueMap.Where(f => f.Value?.Values != null && f.Value.Values.Count > 0)
                .Select(f => Combine(f.Value.Values.Select(v => layer.BuildQuery(f.Key, v)), f.Value.ValueOperator));
            string own = Combine(fields, group.IntraGroupBooleanOperator);
            // Aux groups recurse, and each is built as a full group with its own aux groups.
            string aux = Combine(group.AuxCriteria.Select(GroupQuery), group.AuxSetBooleanOperator);
            return Combine(new[] { own, aux }, group.AuxBindingBooleanOperator);
        }

        /// <summary>
        /// NOT negates the parts taken together; ANDNOT and ORNOT join the first part with the rest negated.
        /// </summary>
        private string Combine(IEnumerable<string> parts, IRBooleanOperator op)
        {
            // Empty parts are dropped first, so an absent side never adds an empty term. If every
            // part is empty, the result is empty, and callers drop it in turn.
            List<string> list = parts.Where(p => !String.IsNullOrEmpty(p)).ToList();
            if (list.Count == 0)
            {
                return String.Empty;
            }
            switch (op)
            {
                case IRBooleanOperator.NOT:
                    // Parts a and b give NOT of (a OR b), matching documents that match neither.
                    return layer.BuildQuery(layer.BuildQuery(list, QueryOperator.OR), QueryOperator.NOT);
                case IRBooleanOperator.ANDNOT:
                case IRBooleanOperator.ORNOT:
                    // With parts a, b and c, ANDNOT gives a AND NOT (b OR c). With a single part,
                    // rest is empty and nothing is negated.
                    string rest = list.Count > 1 ? layer.BuildQuery(layer.BuildQuery(list.Skip(1), QueryOperator.OR), QueryOperator.NOT) : String.Empty;
                    return layer.BuildQuery(new[] { list[0], rest }, op == IRBooleanOperator.ANDNOT ? QueryOperator.AND : QueryOperator.OR);
                case IRBooleanOperator.OR:
                    return layer.BuildQuery(list, QueryOperator.OR);
                default:
                    // AND, NONE, EQ, GT and all their aliases join with AND here.
                    return layer.BuildQuery(list, QueryOperator.AND);
            }
        }
    }
}
