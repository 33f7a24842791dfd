/*
 * Runs one search against several search-results proxies in parallel and merges their answers.
 * ExecuteSearch gets the proxies for the container, builds a separate criteria object for each,
 * queues each proxy's ExecuteSearch on a SmartThreadPool and waits for all of them with no
 * timeout. Each returned collection gets its per-engine result transformation and is handed to the
 * mixer, a RoundRobinMixer unless replaced; the mixed aggregate is then stamped with the
 * container's paging, keyword, sample size and request id. Exceptions are logged or swallowed,
 * never rethrown, so callers must expect a null result.
 */
using Amib.Threading;
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.IndexOperations;
using DM2WebLib.Search;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using CVWebService;

namespace com.pelvevel.biz.search.federation
{
        public class CVSimpleFederator : AFederator
    {
	/// <summary>
	/// Installs a RoundRobinMixer by default; the inherited Mixer setter can swap it before
	/// ExecuteSearch runs.
	/// </summary>
	public CVSimpleFederator () : base()
        {
	    GlobalInitializer.getLogger().debugLvl(2,"Using the {0} for Federation",this.GetType().ToString());
	    _mixer = new RoundRobinMixer();
        }

        public override IRResultAggregate
        ExecuteSearch(IRSearchContainer container)
        {

            IRResultAggregate results = null;
            string _methodName = "CVSimpleFederator:ExecuteSearch";
            try
            {
                List<ISearchResultsManagerProxy> instances = SearchResultsFactory.GetInstance(dmConf.getFocus()).GetSearchResultsManagerProxy(container);

                // Each proxy gets its own IRSearchCriteria built from the container's criteria,
                // kept in step with the proxy list by position.
                IRSearchCriteria[] clonedCriteria = new IRSearchCriteria[instances.Count];
                // The page size has to reach the mixer before MixResults, since the round-robin
                // mix keeps at most that many items.
                _mixer.PageSize = container.ProcessingInfo.PageSize;
                GlobalInitializer.getLogger().debugLvl(2,"Executing Federated Search using Page Size of {0} ",
                                container.ProcessingInfo.PageSize);
                for (int i = 0; i < clonedCriteria.Count(); i++)
                {
                    clonedCriteria[i] = new IRSearchCriteria(container.Criteria);
                }
		GlobalInitializer.getLogger().debugLvl(5,"Cloned Search Criteria to {0} instances ",clonedCriteria.Count());

		SmartThreadPool threadPool = new SmartThreadPool();
		List<IWorkItemResult> threadResults=  new List<IWorkItemResult>();

		if (instances == null || instances.Count <= 0) {
			return null;
		}

                   if (container.Criteria != null &&
                        _mixer != null &&
                        instances != null &&
                        instances.Count > 0)
                {

                    try
                    {

			// i counts only non-null proxies, so clones pair with proxies skipping nulls; for
			// proxies [A, null, B], A gets clone 0 and B gets clone 1.
			int i = 0;


                	foreach (ISearchResultsManagerProxy instance in instances)
                	{
				if (instance != null)
				{
				   if (i < clonedCriteria.Count() &&
					i < instances.Count && clonedCriteria[i] != null) {

				    GlobalInitializer.getLogger().debugLvl(5,"Adding Search Execution item {0} to Smart Thread Pool ",instance.Name);
				    threadResults.Add( threadPool.QueueWorkItem(instance.ExecuteSearch,clonedCriteria[i]));
				   }
				   i++;
				}
                	}

                    GlobalInitializer.getLogger().debugLvl(5,"Waiting For \"Search Executions\" ");
			// wait for all threads to complete ...NO timeout
			//
			IWaitableResult[] wResults = threadResults.ToArray();
			// If the unbounded wait reports failure, the search returns null without mixing
			// anything.
			if (SmartThreadPool.WaitAll(wResults) == false) { 
	                    GlobalInitializer.getLogger().debugLvl(5,"Wait For \"Search Executions\" unsuccessful");
				return null; 
			}

			// Reset so the loop reads threadResults in the order the work items were queued.
			i = 0;

		       foreach (IWorkItemResult w in threadResults) {
			   IRResultCollection result = null;

			   if (threadResults[i] != null) 
			   {
				try
            			{
				   // The result is read as object and cast with as, so another type yields null
				   // and is skipped; if reading it throws, the exception is logged and that engine
				   // contributes nothing.
				   result = ((IWorkItemResult<object>)threadResults[i]).Result as IRResultCollection;

			 	   // The transformation runs only for responses that name their engine; if it
			 	   // throws, the result is still passed to the mixer below.
			 	   if (result != null &&
				       result.IndividualResponse != null &&
				      ! String.IsNullOrEmpty(result.IndividualResponse.enginename)) {
				      
				      //arpity 10s of millions of results this could be a 
				      // big palava, as it copies every single
				      // result into a new version
				      // reasonably efficient, and gives us 
				      // cleaner abstributiona
				      QueryRefinementAndResultsXformation.ApplyResultsXformationToResponsePerEngine(
						      result.resultXformation,
						      result.IndividualResponse);
                    	                GlobalInitializer.getLogger().debugLvl(5,"Retrieved Search Execution Result for {0}",result.IndividualResponse.enginename);
				    }
				}
				catch (Exception ex)
				{
                    			GlobalInitializer.getLogger().logException(_methodName, ex);
				}
				if (result != null)
				{
				    // With the default RoundRobinMixer, sets without items are refused and sets
				    // are keyed by engineid, so a later set with the same engineid replaces an
				    // earlier one.
				    _mixer.AddResultSet(result);
				}
			   }
			   i++;
			}
                        GlobalInitializer.getLogger().debugLvl(5,"Mixing Search Execution Results");
			// Metadata is stamped only when mixing succeeds; otherwise results stays null.
			if(_mixer.MixResults() && _mixer.Results != null)
			{
				results = _mixer.Results;
				// Only paging, keyword, sampling and request fields are overwritten; the totalHits
				// computed by the mixer is kept.
				results.AggregateResponse.proccessingInfo.pageSize = (int)container.ProcessingInfo.PageSize;
				results.AggregateResponse.proccessingInfo.keywords = container.Criteria.keyword;
				results.AggregateResponse.proccessingInfo.fromResultOffset = (long)container.ProcessingInfo.ResultOffset;
				results.AggregateResponse.proccessingInfo.sampledHits = container.ProcessingInfo.SampleSize;
				results.AggregateResponse.proccessingInfo.searchRequestId = container.ID;

                    		GlobalInitializer.getLogger().debugLvl(5," Search Mixing Summary: keyword:{0},PageSize:{1},Offset:{2},SampleSize:{3},RequestID:{4}",
					   container.Criteria.keyword,
                                           (int)container.ProcessingInfo.PageSize,
					   container.ProcessingInfo.ResultOffset,
					   container.ProcessingInfo.SampleSize,
					   container.ID);

			}
			else
			{
                    		GlobalInitializer.getLogger().debugLvl(5,"Mixing Search Execution Results FAILED");
			}
                    }
            	    catch (WorkItemResultException ex)
            	    {

                    	GlobalInitializer.getLogger().logException(_methodName, ex);

            	    }
            	    catch (Exception ex)
            	    {
                    	GlobalInitializer.getLogger().logException(_methodName, ex);

            	    }

                }
            }
            catch (Exception)
            {
            }
            // Null when there are no proxies, the wait fails, mixing fails, or an exception occurs
            // before the aggregate is assigned.
            return results;
        }
    }
}
