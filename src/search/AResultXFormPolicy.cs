using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Base for result policies, so a policy only has to supply Apply; PolicyManager holds them
    /// through IResultXformPolicy.
    /// </summary>
    internal abstract class AResultXformPolicy : IResultXformPolicy
    {
        //abstract function that needs to be implemented by concrete classes
        public abstract IRResultTransform Apply(IRResultTransform resXform);
    }

}
