using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// IResultTranformPolicy defines an interface which represents a policy which needs to be applied to
    /// IRResultTransform
    /// </summary>
    internal interface IResultXformPolicy
    {
        /// <summary>
        /// Implementations return the transform to pass on to the next policy, which may be the
        /// same instance they were given.
        /// </summary>
        IRResultTransform Apply(IRResultTransform resXform);
    }

}
