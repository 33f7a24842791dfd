/*
 * Abstract base for federators: subclasses implement ExecuteSearch and share a mixer slot that
 * outside code can only set and a results slot that it can only read.
 */
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search.federation
{
	public abstract class AFederator : IFederator
	{
		  
	    protected IRResultsMixer _mixer = null;

	    protected IRResultAggregate _results = null;

	    public abstract IRResultAggregate
	    ExecuteSearch(IRSearchContainer criteria);

	    public virtual IRResultsMixer 
	    Mixer {
		set { 
		    _mixer = value;
		}
	    }

	    public virtual IRResultAggregate
	    Results {
		get {
		    return _results;
		}
	    }
	}
}
