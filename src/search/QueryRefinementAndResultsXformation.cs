/*
 * Converts between the search message types prefixed CV and the Pelvevel.InfoRetrieval model types
 * prefixed IR. On the request side, ApplyQueryRefinementToSearch builds a refinement with
 * GetIRQueryRefinement, which works down through GetIRQueryFacet, GetIRFacet and GetIRFacetBin,
 * and attaches it to the search container. On the response side, a result transform can first be
 * filtered through a PolicyManager holding a FacetFilterResXFormPolicy. It is then converted by
 * GetCVXformedSearchResp, which works down through GetCVResponseFacet, GetCVFacet and
 * GetCVFacetBin. The object converters return null when their guard fields are null or empty. The
 * enum converters map any unlisted value to an indeterminate or unknown member.
 */
using System;
using System.Collections.Generic;

using Pelvevel.InfoRetrieval;

using DM2ContentIndexingMsg;

using com.pelvevel.biz.legacy;

using Pelvevel.Utils;
using CVWebCoreServiceBusinessLayer;
using CVWebCoreServiceBusinessLayer.Auth;

namespace com.pelvevel.biz.search
{
    internal static class QueryRefinementAndResultsXformation
    {
        /// <summary>
        /// Returns true only when both arguments are non-null, the container has at least one
        /// context, and the request yields a refinement, which needs a non-empty request ID.
        /// Callers learn about failures only through the return value.
        /// </summary>
        internal static bool ApplyQueryRefinementToSearch(CVSearchRefinementReq qRefinement, IRSearchContainer searchConditions)
        {
            bool retVal = false; //failure assumed
            // Tag passed to the logger so that logged exceptions can be traced to this method.
            String CONTEXT = "QueryRefinementAndResultsXformation:ApplyQueryRefinementToSearch";

            try
            {
                if (qRefinement != null && searchConditions != null)
                {
                    if (searchConditions.ContextSet != null && searchConditions.ContextSet.Count > 0)
                    {
                        // GetIRQueryRefinement reads InfoForQueryRefinement from ObjectMap using
                        // the request's ID, so that lookup happens before the ID is replaced
                        // below.
                        IRQueryRefinement refinement = GetIRQueryRefinement(qRefinement);

						if (refinement == null)
						{
                            return retVal;  //invalid params, return failure
						}

                        // The refinement takes the search criteria's identifier, which replaces
                        // the request ID it was constructed with, before it is stored as the
                        // container's QueryModifications.
                        refinement.ID = searchConditions.Criteria.Identifier;
                        searchConditions.QueryModifications = refinement;

                        //indicate to caller that we succeeded in the QRefinement
                        if (refinement != null)
                        {
                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the method falls through and
                // returns the initial false.
                GlobalInitializer.getLogger().logException(CONTEXT, ex);
            }

            return retVal;
        }


        /// <summary>
        /// Each call builds a fresh PolicyManager, so no policy state carries over between calls.
        /// The facet filter calls RemoveFacetByName on the caller's own transform object rather
        /// than on a copy.
        /// </summary>
        internal static bool ApplyResultsXformationToSearchResponse(IRResultTransform xformedResults, CVSearchResp resultsResp)
        {
            bool retVal = false;

            // When either input is null, the method returns false and leaves resultsResp
            // untouched.
            if (xformedResults != null && resultsResp != null)
            {
                //policy manager to apply custom results xformation
                PolicyManager rxPolMgr = new PolicyManager();

                //remove facets which are entirely negligible or cannot be simply represented on the results page
                rxPolMgr.AddResultXformPolicy(new FacetFilterResXFormPolicy());
               
                //apply rxpolicies to the xformed response
                xformedResults = rxPolMgr.ApplyResultTransformPolicies(xformedResults);


                //EXPENSIVE OPS**:: LAst opportunity for tweaking the IResultTransform XForm to the result transforms applicable to WCS
                resultsResp.resultXform = GetCVXformedSearchResp(xformedResults);

                // The result reflects only the input checks above. resultXform can still be set to
                // null when GetCVXformedSearchResp rejects a transform that lacks an EngineID, an
                // ID or Facets.
                if (resultsResp != null)
                {
                    retVal = true; //indicate success
                }
            }

            return retVal;
        }


        /// <summary>
        /// Unlike the search-response variant, this applies no policies, so the navigator facets
        /// that FacetFilterResXFormPolicy would remove are passed on unfiltered.
        /// </summary>
        internal static bool ApplyResultsXformationToResponsePerEngine(IRResultTransform xformedResults, ResponsePerEngine resultsResp)
        {
            bool retVal = false;

            // This variant also returns false when the transform has no facets, whereas the
            // search-response variant only needs non-null inputs.
            if (xformedResults != null && xformedResults.Facets != null && xformedResults.Facets.Count > 0
                && resultsResp != null)
            {
                //EXPENSIVE OPS**:: LAst opportunity for tweaking the IResultTransform XForm to the result transforms applicable to WCS
                resultsResp.resultXform = GetCVXformedSearchResp(xformedResults);

                if (resultsResp != null)
                {
                    retVal = true; //indicate success
                }
            }

            return retVal;
        }



        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVComparisonOperator to Pelvevel.InfoRetrieval.IRComparisonOperator
        /// </summary>
        /// <param name="paramOp"></param>
        /// <returns></returns>
        internal static IRComparisonOperator GetIRComparisonOperator(CVComparisonOperator paramOp)
        {
            // Five operators map one to one. Any other value, including OP_UNKNOWN, becomes
            // Indeterminate. Example: OP_MOREOREQ becomes GreaterThanOrEquals, and
            // GetCVComparisonOperator turns that back into OP_MOREOREQ.
            IRComparisonOperator irOp = IRComparisonOperator.Indeterminate;

            switch (paramOp)
            {
                case CVComparisonOperator.OP_MORE:
                    irOp = IRComparisonOperator.GreaterThan;
                    break;

                case CVComparisonOperator.OP_MOREOREQ:
                    irOp = IRComparisonOperator.GreaterThanOrEquals;
                    break;

                case CVComparisonOperator.OP_EQUALS:
                    irOp = IRComparisonOperator.Equals;
                    break;

                case CVComparisonOperator.OP_LESSOREQ:
                    irOp = IRComparisonOperator.LessThanOrEquals;
                    break;

                case CVComparisonOperator.OP_LESS:
                    irOp = IRComparisonOperator.LessThan;
                    break;

                default:
                    irOp = IRComparisonOperator.Indeterminate;
                    break;
            }

            return irOp;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRComparisonOperator to DM2ContentIndexingMsg.CVComparisonOperator
        /// </summary>
        /// <param name="paramOp"></param>
        /// <returns></returns>
        internal static CVComparisonOperator GetCVComparisonOperator(IRComparisonOperator paramOp)
        {
            // Inverse of GetIRComparisonOperator for the same five operators. Indeterminate and
            // any other value become OP_UNKNOWN.
            CVComparisonOperator cvOp = CVComparisonOperator.OP_UNKNOWN;

            switch (paramOp)
            {
                case IRComparisonOperator.GreaterThan:
                    cvOp = CVComparisonOperator.OP_MORE;
                    break;

                case IRComparisonOperator.GreaterThanOrEquals:
                    cvOp = CVComparisonOperator.OP_MOREOREQ;
                    break;

                case IRComparisonOperator.Equals:
                    cvOp = CVComparisonOperator.OP_EQUALS;
                    break;

                case IRComparisonOperator.LessThanOrEquals:
                    cvOp = CVComparisonOperator.OP_LESSOREQ;
                    break;

                case IRComparisonOperator.LessThan:
                    cvOp = CVComparisonOperator.OP_LESS;
                    break;

                default:
                    cvOp = CVComparisonOperator.OP_UNKNOWN;
                    break;
            }

            return cvOp;
        }

        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVOrderingStyle to Pelvevel.InfoRetrieval.OrderingStyle
        /// </summary>
        /// <param name="orderStyle"></param>
        /// <returns></returns>
        internal static OrderingStyle GetOrderingStyle(CVOrderingStyle orderStyle)
        {
            // Only three styles are mapped: numeric, recency-based and ascending alphabetical.
            // Every other CVOrderingStyle, including OS_UNKNOWN, yields Indeterminate.
            OrderingStyle oStyle = OrderingStyle.Indeterminate;

            switch (orderStyle)
            {
                case CVOrderingStyle.OS_NUMERIC:
                    oStyle = OrderingStyle.Numeric;
                    break;

                case CVOrderingStyle.OS_RECENCYBASED:
                    oStyle = OrderingStyle.RecencyBased;
                    break;

                case CVOrderingStyle.OS_ALPHABETICALASC:
                    oStyle = OrderingStyle.AlphabeticalAsc;
                    break;

                default:
                    oStyle = OrderingStyle.Indeterminate;
                    break;
            }

            return oStyle;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.OrderingStyle to DM2ContentIndexingMsg.CVOrderingStyle
        /// </summary>
        /// <param name="orderStyle"></param>
        /// <returns></returns>
        internal static CVOrderingStyle GetCVOrderingStyle(OrderingStyle orderStyle)
        {
            // Mirror of GetOrderingStyle. A transform or facet whose AppliedOrdering is
            // Indeterminate is sent out as OS_UNKNOWN.
            CVOrderingStyle cvOStyle = CVOrderingStyle.OS_UNKNOWN;

            switch (orderStyle)
            {
                case OrderingStyle.Numeric:
                    cvOStyle = CVOrderingStyle.OS_NUMERIC;
                    break;

                case OrderingStyle.RecencyBased:
                    cvOStyle = CVOrderingStyle.OS_RECENCYBASED;
                    break;

                case OrderingStyle.AlphabeticalAsc:
                    cvOStyle = CVOrderingStyle.OS_ALPHABETICALASC;
                    break;

                default:
                    cvOStyle = CVOrderingStyle.OS_UNKNOWN;
                    break;
            }

            return cvOStyle;
        }


        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVSearchRefinementReq to Pelvevel.InfoRetrieval.IRQueryRefinement
        /// </summary>
        /// <param name="paramSearchRefinement"></param>
        /// <returns></returns>
        internal static IRQueryRefinement GetIRQueryRefinement(CVSearchRefinementReq paramSearchRefinement)
        {
            // Returns null when the request is null or its ID is null or empty, which
            // ApplyQueryRefinementToSearch reports as failure.
            IRQueryRefinement refinement = null;

            if (paramSearchRefinement != null && !String.IsNullOrEmpty(paramSearchRefinement.ID))
            {
                refinement = new IRQueryRefinement(paramSearchRefinement.ID);
                refinement.EngineID = paramSearchRefinement.engineID;
                // List.ConvertAll produces one output for each input, so request facets that
                // GetIRQueryFacet rejects appear as null entries rather than being dropped.
                refinement.Facets = paramSearchRefinement.facets.ConvertAll<IRQueryFacet>(GetIRQueryFacet);
                refinement.FacetOperator = SearchUtils.GetBooleanOperator(paramSearchRefinement.facetOp);
                // Extra refinement data comes from the ObjectMap singleton, keyed by the request's
                // ID.
                refinement.InfoForQueryRefinement = ObjectMap.Instance().GetItem(paramSearchRefinement.ID);
            }

            return refinement;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRQueryRefinement to DM2ContentIndexingMsg.CVSearchRefinementReq 
        /// </summary>
        /// <param name="paramRefinement"></param>
        /// <returns></returns>
        internal static CVSearchRefinementReq GetCVSearchRefinementReq(IRQueryRefinement paramRefinement)
        {
            return null;
        }


        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVQueryFacet to Pelvevel.InfoRetrieval.IRQueryFacet
        /// </summary>
        /// <param name="paramFacet"></param>
        /// <returns></returns>
        internal static IRQueryFacet GetIRQueryFacet(CVQueryFacet paramFacet)
        {
            IRQueryFacet irFacet = null;

            // Requires both the wrapper and its nested facet. The nested facet supplies the name
            // and value type used to construct the query facet.
            if (paramFacet != null && paramFacet.facet != null)
            {
                irFacet = new IRQueryFacet(paramFacet.facet.name, SearchUtils.GetValType(paramFacet.facet.valType));
                irFacet.BoolOp = SearchUtils.GetBooleanOperator(paramFacet.binOp);
                // GetIRFacet has stricter rules (non-empty ID and name), so FacetInfo can be null
                // even though the query facet itself was built.
                irFacet.FacetInfo = GetIRFacet(paramFacet.facet);
                irFacet.ResultOrdering = GetOrderingStyle(paramFacet.resultOrdering);
            }

            return irFacet;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRQueryFacet to DM2ContentIndexingMsg.CVQueryFacet
        /// </summary>
        /// <param name="paramFacetInfo"></param>
        /// <returns></returns>
        internal static CVQueryFacet GetCVQueryFacet(IRQueryFacet paramFacetInfo)
        {
            return null;
        }

        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVFacet to Pelvevel.InfoRetrieval.IRFacet
        /// </summary>
        /// <param name="paramFacetInfo"></param>
        /// <returns></returns>
        internal static IRFacet GetIRFacet(CVFacet paramFacetInfo)
        {
            IRFacet irFacet = null;

            // ID and name must both be non-empty. The value type is mapped through
            // SearchUtils.GetValType, and each incoming bin is converted by GetIRFacetBin.
            if (paramFacetInfo != null && !String.IsNullOrEmpty(paramFacetInfo.ID) && !String.IsNullOrEmpty(paramFacetInfo.name))
            {
                irFacet = new IRFacet(paramFacetInfo.name, SearchUtils.GetValType(paramFacetInfo.valType));
                // Bins that fail GetIRFacetBin's checks come through ConvertAll as null entries in
                // the list passed to AddFacetBins.
                irFacet.AddFacetBins(paramFacetInfo.bins.ConvertAll<IRFacetBin>(GetIRFacetBin));
                irFacet.FriendlyName = paramFacetInfo.friendlyName;
                irFacet.Count = paramFacetInfo.count;

                if (!String.IsNullOrEmpty(paramFacetInfo.ID))
                {
                    irFacet.ID = paramFacetInfo.ID;
                }
            }

            return irFacet;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRFacet to DM2ContentIndexingMsg.CVFacet 
        /// </summary>
        /// <param name="paramFacetInfo"></param>
        /// <returns></returns>
        internal static CVFacet GetCVFacet(IRFacet paramFacetInfo)
        {
            CVFacet cvFacetInfo = null;

            // Besides a non-empty ID and Name, Bins must be non-null here, because they are
            // converted one by one with GetCVFacetBin.
            if (paramFacetInfo != null && !String.IsNullOrEmpty(paramFacetInfo.ID) && !String.IsNullOrEmpty(paramFacetInfo.Name) && (paramFacetInfo.Bins != null))
            {
                cvFacetInfo = new CVFacet();
                cvFacetInfo.bins = CollectionUtils.ConvertCollectionToList<CVFacetBin, IRFacetBin>(paramFacetInfo.Bins, GetCVFacetBin);
               
                cvFacetInfo.ID = paramFacetInfo.ID;
                cvFacetInfo.name = paramFacetInfo.Name;
                cvFacetInfo.friendlyName = paramFacetInfo.FriendlyName;
                cvFacetInfo.count = paramFacetInfo.Count;
                // Uses the SearchUtils.GetValType overload that maps the IR facet type back to the
                // message value type.
                cvFacetInfo.valType = SearchUtils.GetValType(paramFacetInfo.FType);
            }

            return cvFacetInfo;
        }


        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVFacetBin to Pelvevel.InfoRetrieval.IRFacetBin 
        /// </summary>
        /// <param name="paramFaceBin"></param>
        /// <returns></returns>
        internal static IRFacetBin GetIRFacetBin(CVFacetBin paramFaceBin)
        {
            IRFacetBin irFacetBin = null;
            // A bin needs a non-empty facetID and name. Its values are added through AddValues,
            // and its operator is mapped with GetIRComparisonOperator.
            if (paramFaceBin != null && !String.IsNullOrEmpty(paramFaceBin.facetID) && !String.IsNullOrEmpty(paramFaceBin.name))
            {
                irFacetBin = new IRFacetBin(paramFaceBin.facetID, paramFaceBin.name);
                irFacetBin.AddValues(paramFaceBin.vals);
                irFacetBin.Count = paramFaceBin.count;
                irFacetBin.friendlyName = paramFaceBin.friendlyName;
                irFacetBin.Name = paramFaceBin.name;
                irFacetBin.ComparisonOp = GetIRComparisonOperator(paramFaceBin.comparisonOp);
            }

            return irFacetBin;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRFacetBin to DM2ContentIndexingMsg.CVFacetBin 
        /// </summary>
        /// <param name="paramFacetBin"></param>
        /// <returns></returns>
        internal static CVFacetBin GetCVFacetBin(IRFacetBin paramFacetBin)
        {
            CVFacetBin cvFacetBin = null;

            // The guard checks ID, Name and Vals, while the copied facetID is read from FacetID.
            if (paramFacetBin != null && !String.IsNullOrEmpty(paramFacetBin.ID) && !String.IsNullOrEmpty(paramFacetBin.Name) && (paramFacetBin.Vals != null))
            {
                cvFacetBin = new CVFacetBin();
                // Values go through a string-to-string conversion that produces the message's list
                // type.
                cvFacetBin.vals = CollectionUtils.ConvertCollectionToList<string, string>(paramFacetBin.Vals, CollectionUtils.StringConvertor);
                cvFacetBin.facetID = paramFacetBin.FacetID;
                cvFacetBin.friendlyName = paramFacetBin.friendlyName;
                cvFacetBin.name = paramFacetBin.Name;
                cvFacetBin.count = paramFacetBin.Count;
                cvFacetBin.comparisonOp = GetCVComparisonOperator(paramFacetBin.ComparisonOp);
                cvFacetBin.count = paramFacetBin.Count;
            }

            return cvFacetBin;
        }


        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRResultTransform to DM2ContentIndexingMsg.CVXformedSearchResp 
        /// </summary>
        /// <param name="resultXform"></param>
        /// <returns></returns>
        internal static CVXformedSearchResp GetCVXformedSearchResp(IRResultTransform resultXform)
        {
            CVXformedSearchResp cvResultXform = null;

            // EngineID and ID must be non-empty and Facets non-null; otherwise this returns null,
            // and both Apply methods above store that null in resultXform.
            if (resultXform != null && !String.IsNullOrEmpty(resultXform.EngineID) && !String.IsNullOrEmpty(resultXform.ID) && (resultXform.Facets != null))
            {
                cvResultXform = new CVXformedSearchResp();
                cvResultXform.appliedOrdering = GetCVOrderingStyle(resultXform.AppliedOrdering);
                // Each result facet is converted by GetCVResponseFacet, so each one must pass that
                // method's own ID, Name and FacetInfo checks.
                cvResultXform.facets = CollectionUtils.ConvertCollectionToList<CVResponseFacet, IRResultFacet>(resultXform.Facets, GetCVResponseFacet);
                cvResultXform.ID = resultXform.ID;
                cvResultXform.engineID = resultXform.EngineID;
            }

            return cvResultXform;
        }

        /// <summary>
        /// Convert  DM2ContentIndexingMsg.CVXformedSearchResp to  Pelvevel.InfoRetrieval.IRResultTransform
        /// </summary>
        /// <param name="resultXform"></param>
        /// <returns></returns>
        internal static IRResultTransform GetIRResultTransform(CVXformedSearchResp resultXform)
        {
            return null;
        }

        /// <summary>
        /// Convert DM2ContentIndexingMsg.CVResponseFacet to Pelvevel.InfoRetrieval.IRResultFacet
        /// </summary>
        /// <param name="facet"></param>
        /// <returns></returns>
        internal static IRResultFacet GetIRResultFacet(CVResponseFacet facet)
        {
            return null;
        }

        /// <summary>
        /// Convert Pelvevel.InfoRetrieval.IRResultFacet to DM2ContentIndexingMsg.CVResponseFacet
        /// </summary>
        /// <param name="facet"></param>
        /// <returns></returns>
        internal static CVResponseFacet GetCVResponseFacet(IRResultFacet facet)
        {
            CVResponseFacet cvResponseFacet = null;

            // Requires a non-empty ID and Name plus a non-null FacetInfo; otherwise it returns
            // null.
            if (facet != null && !String.IsNullOrEmpty(facet.ID) && !String.IsNullOrEmpty(facet.Name) && facet.FacetInfo != null)
            {
                cvResponseFacet = new CVResponseFacet();
                // A placeholder facet with an empty bin list is set first. If GetCVFacet rejects
                // FacetInfo, the response still carries a non-null facet with no bins and default
                // fields.
                cvResponseFacet.facet = new CVFacet();
                cvResponseFacet.facet.bins = new List<CVFacetBin>();

                cvResponseFacet.appliedOrdering = GetCVOrderingStyle(facet.AppliedOrdering);

                CVFacet cvFacet = GetCVFacet(facet.FacetInfo);
                if (cvFacet != null)
                {
                    cvResponseFacet.facet = cvFacet;
                    // The result facet's ID overwrites the ID that GetCVFacet copied from
                    // FacetInfo.
                    cvResponseFacet.facet.ID = facet.ID; //Add enginespefic ID to Facet
                }

                // Score and appliedOrdering are set whether or not FacetInfo converted
                // successfully.
                cvResponseFacet.score = facet.Score;
            }

            return cvResponseFacet;
        }

    }
}
