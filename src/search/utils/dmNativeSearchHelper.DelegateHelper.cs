/*
 * Turns the email supplementary filters of a search request into a single EMAIL filter criteria
 * group. GetEmailDelegateCriteria converts each filter into a criteria group, drops any the
 * transform returns null for, then wraps the collection as auxiliary criteria of a new group; it
 * returns null when the request has no such filters or none convert.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.search;
using static Pelvevel.InfoRetrieval.Constants;

namespace com.pelvevel.biz.search.utils
{
	static class DelegateHelper
	{

		private static ICollection<IRFilterCriteriaGroup> 
		TraverseAndCollectEmailDelegateCriteria(
			CVSearchReq searchReq) {

			List<IRFilterCriteriaGroup> retVal =  
				new List<IRFilterCriteriaGroup>();

			// A null anywhere along the advSearchGrp, emailSupplementaryGroup, filters path, or an
			// empty filter list, yields an empty collection rather than an exception.
			if (!ValidateEmailDelegateCriteria(searchReq)) {
				return retVal;
			}
		        
			foreach (CVSearchFilter filter in searchReq.advSearchGrp.emailSupplementaryGroup.filters)
			{
				IRFilterCriteriaGroup filterCriteria =
					SearchUtils.TransformCVSearchFilterToCriteriaGroup(
							filter,
							FilterCriteriaGroup.EMAIL,
							SearchUtils.GenericTransformToValueOperatorSet);
				if (filterCriteria != null) {
					retVal.Add(filterCriteria);
				}
			}
			return retVal;
		}

		private static bool ValidateEmailDelegateCriteria(
			CVSearchReq req) {
			bool retVal = false;
			if (req != null &&
			    req.advSearchGrp != null &&
			    req.advSearchGrp.emailSupplementaryGroup != null &&
			    req.advSearchGrp.emailSupplementaryGroup.filters != null &&
			    req.advSearchGrp.emailSupplementaryGroup.filters.Count > 0) {
				 retVal = true;
			}
			return retVal;
		}

		private static IRFilterCriteriaGroup CreateFilterCriteriaForDelegateCriteria(ICollection<IRFilterCriteriaGroup> delegateCriteria, 
						String groupName) {
		    // An empty collection gives null, so callers get null instead of an EMAIL group with
		    // nothing in it.
		    if (String.IsNullOrEmpty(groupName) ||
			 delegateCriteria == null ||
			 delegateCriteria.Count < 1) {
			 return null;
		    }
		    IRFilterCriteriaGroup retVal = 
			new IRFilterCriteriaGroup(groupName);
		    retVal.AddAuxCriteria(delegateCriteria);
		    return retVal;
		}

		internal static IRFilterCriteriaGroup GetEmailDelegateCriteria(CVSearchReq searchReq) {		
			return CreateFilterCriteriaForDelegateCriteria(
			        TraverseAndCollectEmailDelegateCriteria(searchReq),
			        FilterCriteriaGroup.EMAIL);
		}
	}
}
