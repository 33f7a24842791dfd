using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search.federation
{
    internal class RoundRobinMixer : ARResultsMixer
    {
        /// <summary>
        /// Keyed by engine id, so a later result set from the same engine replaces the earlier one.
        /// </summary>
        protected Dictionary<string, IRResultCollection> resultMap =
            new Dictionary<string, IRResultCollection>();

        public RoundRobinMixer() : base()
	{
	    GlobalInitializer.getLogger().debugLvl(2,"Using the {0} for Results Mixing",this.GetType().ToString());
	}

        public override bool
        AddResultSet(IRResultCollection result)
        {

           bool retVal = false;
            try
            {
 		// Missing or empty result sets are rejected with false and are not stored.
 		if (result == null ||
		    result.IndividualResponse == null ||
		    result.IndividualResponse.resultItems == null ||
		    result.IndividualResponse.resultItems.resultItem == null ||
		    result.IndividualResponse.resultItems.resultItem.Count < 1) {
		    return retVal;	
		}

                resultMap[result.IndividualResponse.engineid] = result;

		retVal = true;
            }
            catch (Exception)
            {

            }
            return retVal;

        }

        /*

               Return top results from each result set, until
               we fill up PageSize or run out of IRResults
	       NOTE : Didnt want to spend time to figure out how to
	       "relevance rank" results from each resultset. As long as
	       the QueryRelevance is normalized to the same score method
	       across vendor engines this is probably "close enough" for 
	       a mix and match of vendor engines
 
        */
        public override bool 
	MixResults()
        {
            bool retVal = false;
            List<GResultItem> rollingResults = new 
		List<GResultItem>();
            try {

                if (resultMap == null) {
		    return retVal;
	        }

		if (resultMap.Count <= 0) {
		    return retVal;
		}

		bool first = true;
		long totalhits =0;

		// calculate total resultCount via aggregating totalHits
		// calculate ordering for combining resultset, combine from the top of each resultset
		// but keep track of complete resultset via totalHits
		for (long i = 0; i < pageSize; i++) {
		    foreach(KeyValuePair<string,IRResultCollection> kvp in resultMap) {

			IRResultCollection result = kvp.Value;
			if (result == null ||
			    result.IndividualResponse == null ||
			    result.IndividualResponse.resultItems == null) {
				continue;
			}

			// Hits are summed only in the first round, so each engine is counted once.
			if (first &&
			    result.IndividualResponse.proccessingInfo != null) {
			    totalhits += result.IndividualResponse.proccessingInfo.totalHits;
			}

			GResultItems itemsP = result.IndividualResponse.resultItems;
			List<GResultItem> resultItems = null;
			if (itemsP.resultItem != null &&
			    itemsP.resultItem.Count > i) {
			    resultItems = itemsP.resultItem;
                            rollingResults.Add(resultItems[(int)i]);
			}
		    }
		    first = false;
		}
		// The map is emptied once mixed, so a later search on the same federator mixes only its own result sets.
		resultMap.Clear();
		long rollingResltsSize = rollingResults.Count;
		// One round can add several items, so the list can overshoot. For example, a page size of
		// 3 with two full engines gives 4 items after round two; the extra ones are trimmed.
		if (rollingResltsSize > pageSize) {
		     rollingResults.RemoveRange((int)pageSize,
					        (int)(rollingResltsSize - pageSize));
		}
		results.AggregateResponse.searchResult.resultItem = 
			rollingResults;
		// although getting totalhits is important for a lot of the table 
		// driven UI stuff, in a future implementation of federation we may
		// not select all resultsets due to time, so perhaps there is a more accurate
		// way to totalhits, this file is intended to be easily replaceable for more
		// advanced algorithims

		results.AggregateResponse.proccessingInfo.totalHits = totalhits;

		retVal = true;

            }
            catch (Exception)
            {

            }
            return retVal;
	}
    }
}
