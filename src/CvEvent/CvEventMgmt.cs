/*
 * Reads numeric time-filter values from an event request into a fixed two-slot list and holds a
 * helper that builds Error objects, plus a set of fixed error-message texts.
 * ExtractTimeFilterValues walks each filter's string values, parses them as longs and picks the
 * slot from the request's eventSearchType. GetEventError packs a code and a log message into an
 * Error.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.CvEvent
{
    public class CvEventMgmt
    {
        /// <summary>
        /// Always returns exactly two elements, slot 0 and slot 1, each starting at 0. Filters are
        /// handled in order, and a later filter can overwrite a slot an earlier one set, so the
        /// last filter holding a parseable value decides that slot.
        /// </summary>
        public List<long> ExtractTimeFilterValues(CvEventReq eventReq)
        {
            List<long> myTimeFilterValues = new List<long>();
            myTimeFilterValues.Add(0);
            myTimeFilterValues.Add(0);

            // If any link in this chain is null, the default [0, 0] is returned unchanged.
            if (eventReq.searchFilter != null && eventReq.searchFilter.filter != null && eventReq.searchFilter.filter.filters != null)
            {

                FieldValue fv;
                long temp;
                int timeFilterArrayIndex;
                List<FieldValue> myFilters = eventReq.searchFilter.filter.filters;

                if (myFilters != null && myFilters.Count > 0)
                {
                    for (int i = 0; i < myFilters.Count; i++)
                    {
                        fv = myFilters[i];

                        // The position resets for each filter, so positional mapping counts from
                        // the start of each filter's own value list.
                        timeFilterArrayIndex = 0;
                        temp = 0;
                        foreach (String myValue in fv.fieldValues.values)
                        {
                            if (long.TryParse(myValue, out temp))
                            {
                                // For these two search types, only the first parseable value of a
                                // filter is used, and it goes to slot 0. The break ends only this
                                // filter's value loop, and the outer loop moves on to the next
                                // filter.
                                if ((eventReq.eventSearchType == CvEventSearchType.FuturePastRunningEvents) || eventReq.eventSearchType == CvEventSearchType.HistricalEvents)
                                {
                                    myTimeFilterValues[0] = temp;
                                    break;
                                }
                                else if (eventReq.eventSearchType == CvEventSearchType.FutureEvents)
                                {
                                    myTimeFilterValues[1] = temp;
                                    break;
                                }
                                else
                                {
                                    // Other search types map values by position: values "10","20"
                                    // give slots 10 and 20; a third value is ignored because only
                                    // two slots exist.
                                    if (timeFilterArrayIndex < myTimeFilterValues.Count)
                                        myTimeFilterValues[timeFilterArrayIndex] = temp;
                                }
                            }
                            // This advances even when parsing fails. In the positional case,
                            // values "abc","20" leave slot 0 at 0 and put 20 in slot 1.
                            timeFilterArrayIndex++;
                        }
                    }
                }
            }
            return myTimeFilterValues;
        }

        /// <summary>
        /// Builds an Error with errorCode and errLogMessage set from the arguments.
        /// </summary>
        private Error GetEventError(int errCode, string errorMsg)
        {
            return new Error()
            {
                errorCode = errCode,
                errLogMessage = errorMsg
            };
        }
    }

    /// <summary>
    /// DOMAIN_NOT_FOUND has a {0} placeholder, so it must be passed through composite formatting
    /// with the domain name before use. The other texts are complete as they stand.
    /// </summary>
    public class CvEventExceptionStrings
    {
        public const String UNABLE_TO_FETCH_PROVIDERS = "Unable to fetch provider list";
        public const String UNABLE_TO_COMMUNICATE_WITH_AD = "Unable to communicate with active directory server";
        public const String AD_AUTHENTICATION_FALIED = "Active directory authentication failed";
        public const String UNEXPECTED_ERROR_OCCURRED = "Unexpected error occurred. Kindly check logs for more details";
        public const String DOMAIN_INFORMATION_EMPTY = "Domain Information not provided in request. Cannot proceed further";
        public const String DOMAIN_NOT_FOUND = "Domain \"{0}\" not found. Cannot proceed further";
        public const String EVENT_CREATOR_NOT_SPECIFIED = "Event creator not specified in request";
        public const String INVALID_UNKNOWN_USER = "Invalid or unknown event user specified";
        public const String UNSUPPORTED_SEARCH_FILTER = "Unsupported search filter";
        public const String EMPTY_EVENT_REQUEST = "Empty event request OR unable to parse event request";
        public const String EMPTY_EVENT_RESPONSE = "Empty event response";
        public const String EMPTY_EVENT_PARTICIPANT_LIST = "Empty event participant list";
        public const String UNABLE_TO_SEND_MAIL = "Failed to send mail to recipients";
        public const String EMPTY_GROUP_REQUEST = "Empty group request";
    }
}
