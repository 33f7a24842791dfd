using System.Collections.Generic;
using System.Linq;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Hands out one results manager per engine of a search container.
    /// </summary>
    public class SearchResultsFactory
    {
        private readonly string instance;

        private SearchResultsFactory(string instance)
        {
            this.instance = instance;
        }

        public static SearchResultsFactory GetInstance(string instance)
        {
            return new SearchResultsFactory(instance);
        }

        public List<ISearchResultsManager> GetSearchResultsManager(IRSearchContainer container)
        {
            return container.ContextSet.Select(c => (ISearchResultsManager)new SolrSearchResultsManager(instance, container.ProcessingInfo)).ToList();
        }

        /// <summary>
        /// Managers already initialised with their engines; engines that cannot be reached are left out.
        /// </summary>
        public List<ISearchResultsManagerProxy> GetSearchResultsManagerProxy(IRSearchContainer container)
        {
            List<ISearchResultsManagerProxy> proxies = new List<ISearchResultsManagerProxy>();
            foreach (IRContextInfo context in container.ContextSet)
            {
                SolrSearchResultsManager manager = new SolrSearchResultsManager(instance, container.ProcessingInfo);
                if (manager.InitializeSearchResultsManager(context))
                {
                    proxies.Add(manager);
                }
            }
            return proxies;
        }
    }
}
