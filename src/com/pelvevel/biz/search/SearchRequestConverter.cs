/*
 * Either wraps an existing request, whose groups getGroup finds or adds in place, or keeps a
 * keyword, site mode, user, page and document ids from which getNewRequest builds a fresh request.
 * getGroup dereferences request, so it needs an instance made by the first constructor.
 */
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Reads and builds search requests: the filter group of a given name, or a new request for a
    /// keyword limited to some documents.
    /// </summary>
    public class SearchRequestConverter
    {
        /// <summary>
        /// Set only by the first constructor; getGroup adds groups and filters to this request
        /// object itself, so the caller's request changes.
        /// </summary>
        private readonly CVSearchReq request;
        private readonly string keyword;
        private readonly DM2ContentIndexingDataContract.SiteMode mode;
        private readonly string userGuid;
        private readonly int start;
        private readonly int count;
        private readonly List<string> documentIds;

        public SearchRequestConverter(CVSearchReq request)
        {
            this.request = request;
        }

        public SearchRequestConverter(string keyword, DM2ContentIndexingDataContract.SiteMode mode, string userGuid, int start, int count, List<string> documentIds)
        {
            this.keyword = keyword;
            this.mode = mode;
            this.userGuid = userGuid;
            this.start = start;
            this.count = count;
            this.documentIds = documentIds;
        }

        /// <summary>
        /// The request's group of that name: e-mail and file groups among the e-mail and file
        /// filters, every other (named groups: report, client group) among the common filters. A missing group is added to the request.
        /// </summary>
        public CVSearchGroup getGroup(GroupName groupName)
        {
            if (request.advSearchGrp == null)
            {
                request.advSearchGrp = new CvAdvancedSearchGroup();
            }
            List<CVSearchGroup> groups;
            switch (groupName)
            {
                case GroupName.FILTER_EMAIL:
                    // The chained assignment stores a newly made list back on the request, so a
                    // group added below stays in it.
                    groups = request.advSearchGrp.emailFilter = request.advSearchGrp.emailFilter ?? new List<CVSearchGroup>();
                    break;
                case GroupName.FILTER_FILE:
                    groups = request.advSearchGrp.fileFilter = request.advSearchGrp.fileFilter ?? new List<CVSearchGroup>();
                    break;
                default:
                    groups = request.advSearchGrp.commonFilter = request.advSearchGrp.commonFilter ?? new List<CVSearchGroup>();
                    break;
            }
            // Null entries are skipped, and the first group with the identifier wins; later
            // duplicates stay untouched.
            CVSearchGroup group = groups.Find(g => g != null && g.groupIdentifier == groupName);
            if (group == null)
            {
                group = new CVSearchGroup { groupIdentifier = groupName };
                groups.Add(group);
            }
            // A group lacking a filter gets one joining its fields by AND; an existing filter
            // keeps its operator, and filters is never null on return.
            group.filter = group.filter ?? new CVSearchFilter { interFilterOP = IRBooleanOperator.AND };
            group.filter.filters = group.filter.filters ?? new List<FieldValue>();
            return group;
        }

        public CVSearchReq getNewRequest()
        {
            SiteMode siteMode;
            // The two SiteMode enums are matched by name; when the name is missing from the
            // message enum, TryParse leaves siteMode at its default value.
            System.Enum.TryParse(mode.ToString(), out siteMode);
            CVSearchReq newRequest = new CVSearchReq
            {
                mode = siteMode,
                userInformation = new UserInfo { userGuid = userGuid },
                advSearchGrp = new CvAdvancedSearchGroup { cvSearchKeyword = new CVSearchKeyword { keyword = keyword } },
                searchProcessingInfo = new SearchProcessingInfo { resultOffset = start, pageSize = (uint)count }
            };
            // The ids are copied into a new list and joined by OR on the content id field, so a
            // document matching any one id qualifies; with no ids only the keyword limits the
            // search.
            if (documentIds != null && documentIds.Count > 0)
            {
                newRequest.AddFieldToFileFilter(ContentIndexFields.CONTENTID, new List<string>(documentIds), IRBooleanOperator.OR);
            }
            return newRequest;
        }
    }
}
