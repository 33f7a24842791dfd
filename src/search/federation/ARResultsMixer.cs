/*
 * Abstract base for result mixers: the constructor prepares an empty aggregate response,
 * subclasses collect result sets through AddResultSet and fill that response in MixResults, and
 * PageSize is stored for them to read.
 */
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.search.federation
{
	
	abstract class ARResultsMixer : 
		IRResultsMixer 
	{
		 
		protected IRResultAggregate results = null;
		  
		protected long pageSize = 0;

		public abstract bool 
		AddResultSet(IRResultCollection result);

		public abstract bool 
		MixResults();
                     
            public ARResultsMixer()
            {
		results = new IRResultAggregate();
                results.AggregateResponse = new CVSearchResp();
                results.AggregateResponse.engineid = new System.Guid().ToString();
                results.AggregateResponse.searchResult = new GResultItems();
                results.AggregateResponse.proccessingInfo = new GProcessingInfo();
                // Starting with an empty item list lets TotalResultCount read 0 before any mixing.
                results.AggregateResponse.searchResult.resultItem = 
                    new List<GResultItem>();
            }

            public virtual IRResultAggregate 
	    Results { 
		get {			
			return results;
		}
	    }


	    public virtual long 
	    TotalResultCount {
		get {
                    long totalResults = 0;       
                    // If any link in the response chain is null, the exception is swallowed and
                    // the count falls back to 0.
                    try {
                        return (
                            results.AggregateResponse.searchResult.resultItem.Count
                        );
                    } catch {

                    }
                    return totalResults;
		}
	    }
 
	    public virtual long 
	    PageSize {
		set {
		    pageSize = value;
		}
	    }

	}

}
