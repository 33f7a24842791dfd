/*
 * Holds two ordered policy lists, one for result transforms and one for query refinements, and
 * runs each list as a pipeline in which every policy receives the previous policy's output.
 * Callers register policies with the Add methods first, then call the matching Apply method. Both
 * fields start as List instances, so policies run in the order they were added.
 */
using System.Collections.Generic;

using Pelvevel.InfoRetrieval;


namespace com.pelvevel.biz.search
{
    internal class PolicyManager
    {
        /// <summary>
        /// Both collections start empty, so an Apply call before any Add returns its input
        /// unchanged. The Add methods recreate a collection if it has been set to null.
        /// </summary>
        protected ICollection<IResultXformPolicy> resXformpolicies = new List<IResultXformPolicy>();
        protected ICollection<IQueryRefnmtPolicy> qRefnpolicies = new List<IQueryRefnmtPolicy>();

        internal PolicyManager()
        {
        }

        /// <summary>
        /// Returns false and adds nothing for a null policy; otherwise it appends the policy and
        /// returns true. Duplicates are not checked, so adding the same policy twice makes it run
        /// twice.
        /// </summary>
        internal bool AddResultXformPolicy(IResultXformPolicy policy)
        {
            bool retVal = false;

            if (policy == null)
            {
                return retVal;
            }

            if (resXformpolicies == null)
            {
                resXformpolicies = new List<IResultXformPolicy>();
            }
            resXformpolicies.Add(policy);
            retVal = true;

            return retVal;
        }

        /// <summary>
        /// Same contract as AddResultXformPolicy, applied to the query refinement list.
        /// </summary>
        internal bool AddQueryRefinementPolicy(IQueryRefnmtPolicy policy)
        {
            bool retVal = false;

            if (policy == null)
            {
                return retVal;
            }

            if (qRefnpolicies == null)
            {
                qRefnpolicies = new List<IQueryRefnmtPolicy>();
            }
            
            qRefnpolicies.Add(policy);
            retVal = true;

            return retVal;
        }

        internal IRResultTransform ApplyResultTransformPolicies(IRResultTransform inResXform)
        {
            IRResultTransform outResXform = inResXform;

            if (outResXform == null)
            {
                return null;
            }

            // Null entries are skipped. If a policy returns null, that null is passed to the next
            // policy, so the chain can end in null even though the input was not null.
            foreach (IResultXformPolicy resPolicy in resXformpolicies)
            {
                if (resPolicy != null)
                {
                    outResXform = resPolicy.Apply(outResXform);
                }
            }

            return outResXform;
        }

        internal IRQueryRefinement ApplyQueryRefinementPolicies(IRQueryRefinement inQRefnmt)
        {
            IRQueryRefinement outQRefnmt = inQRefnmt;

            if (outQRefnmt == null)
            {
                return null;
            }

            // Same chaining as for result transforms: each non-null policy receives the previous
            // output.
            foreach (IQueryRefnmtPolicy qRefPolicy in qRefnpolicies)
            {
                if (qRefPolicy != null)
                {
                    outQRefnmt = qRefPolicy.Apply(outQRefnmt);
                }
            }

            return outQRefnmt;
        }

    }
}
