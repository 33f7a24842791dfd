/*
 * Turns a nested search-condition tree into one query string and sets up the query layer's result
 * fields, email/file filter flags and facet methods. BuildQuery calls itself on each child
 * condition. It joins the non-empty, distinct fragments through QueryLayer using each node's own
 * operator. AddResultFieldNames throws away any fields already set and builds a fixed list,
 * extended by cloud mode, healthcare or dynamic-field settings and case-manager mode. The
 * email-only and file-only flags live as one-element string lists in
 * QueryLayer.ExtendedSearchParameters, so AddResultFieldNames sees whatever file-only value was
 * stored before it runs.
 */
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using DM2WebLib.CustomGen;
using DMCVMsgMgmt;
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib;
using IR.Plugin.Manager;
using com.pelvevel.biz.nodemanager;
using IR.Constants;
using cvInfoRetrievalService;

namespace com.pelvevel.biz.search
{
    public abstract partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        /// <summary>
        /// Returns an empty string for a null condition, or when neither its filters nor its
        /// children produce text. For example, filters giving "A" and children giving "B" and "A"
        /// produce the list [A, B], which is joined with this node's operator.
        /// </summary>
        public string BuildQuery(CVSearchCondition condition)
        {
            string query = string.Empty;

            if (condition != null)
            {
                List<String> queries = new List<String>();

                if (condition?.filters?.Count > 0)
                {
                    string filterString = BuildCriteriaForFilters(condition.filters, condition.conditionOP);
                    if (!string.IsNullOrEmpty(filterString) && !queries.Contains(filterString))
                    {
                        queries.Add(filterString);
                    }
                }

                if (condition?.conditions?.Count > 0)
                {
                    foreach (CVSearchCondition condition_ in condition.conditions)
                    {
                        string conditionString = BuildQuery(condition_);
                        // A child that yields nothing, such as one with no filters or children, is
                        // skipped. A fragment identical to one already collected is not added
                        // again.
                        if (!string.IsNullOrEmpty(conditionString) && !queries.Contains(conditionString))
                        {
                            queries.Add(conditionString);
                        }
                    }
                }

                if (queries.Any())
                {
                    // Only this node's operator is applied here, because each child's operator was
                    // already applied inside its own recursive call.
                    query = QueryLayer.BuildQuery(queries, ConvertIROperatorToQueryOperator(condition.conditionOP));
                }
            }

            return query;
        }

        protected bool IsCaseManagerRequest
        {
            get
            {
                // A null searchRequest makes the comparison false instead of throwing, so the
                // property reads false when there is no request.
                return searchRequest?.GetComplianceSearchMode().IsSet(ComplianceSearchMode.CaseManager) == true;
            }
        }

        protected virtual void AddResultFieldNames()
        {
            // When the field list is restricted, whatever fields are already on QueryLayer stay
            // untouched and nothing below is added.
            if (restrictedFieldList)
            {
                return;
            }

            if (QueryLayer.Fields == null)
            {
                // client did not pass along specific result fields, initialize the list to capture all metadata
                QueryLayer.Fields = new List<string>();
            }
            else
            {
                // client set result fields or result fields are set by search engine - ignore them and fetch all fields by default
                QueryLayer.Fields.Clear();
            }

            // The list is filled in this order, and List keeps insertion order.
            QueryLayer.Fields.Add("APPTYPE");
            QueryLayer.Fields.Add("COMMCELLNO");
            QueryLayer.Fields.Add("CLIENTID");
            QueryLayer.Fields.Add("APPID");
            QueryLayer.Fields.Add("SIZEINKB");
            QueryLayer.Fields.Add("MODIFIEDTIME");
            QueryLayer.Fields.Add("FILE_ACCESSEDTIME");
            QueryLayer.Fields.Add("JOBID");
            QueryLayer.Fields.Add("CIJOBID");
            QueryLayer.Fields.Add("BACKUPTIME");
            QueryLayer.Fields.Add("AFILEID");
            QueryLayer.Fields.Add("AFILEOFFSET");
            QueryLayer.Fields.Add("AFILELENGTH");
            QueryLayer.Fields.Add("EMAIL_SUBJECT");
            QueryLayer.Fields.Add("FILE_NAME");
            QueryLayer.Fields.Add("EMAIL_RECEIVED_TIME");
            QueryLayer.Fields.Add("EMAIL_ATTACHEDTO");
            QueryLayer.Fields.Add("EMAIL_TO");
            QueryLayer.Fields.Add("EMAIL_FROM");
            QueryLayer.Fields.Add("EMAIL_CC");
            QueryLayer.Fields.Add("EMAIL_BCC");
            QueryLayer.Fields.Add("LINKS");
            QueryLayer.Fields.Add("LINKOWNERS");
            QueryLayer.Fields.Add("EMAIL_SMTPTO");
            QueryLayer.Fields.Add("EMAIL_SMTPFROM");
            QueryLayer.Fields.Add("EMAIL_SMTPCC");
            QueryLayer.Fields.Add("EMAIL_SMTPBCC");
            QueryLayer.Fields.Add("EMAIL_RECIPIENTLIST");
            QueryLayer.Fields.Add("EMAIL_FROMRECIPIENTLIST");
            QueryLayer.Fields.Add("EMAIL_MSGFLAGS");
            QueryLayer.Fields.Add("FAST_URL");
            QueryLayer.Fields.Add("FILE_CREATEDTIME");
            QueryLayer.Fields.Add("FAST_MIME");
            QueryLayer.Fields.Add("CISTATE");
            QueryLayer.Fields.Add("CONTENTID");
            QueryLayer.Fields.Add("DCFLAGS");
            QueryLayer.Fields.Add("docvector");
            QueryLayer.Fields.Add("FOLDER");
            QueryLayer.Fields.Add("FILE_FOLDER");
            QueryLayer.Fields.Add("ENTITY");
            QueryLayer.Fields.Add("EMAIL_HEADER");
            QueryLayer.Fields.Add("FOLDER_PATH");
            QueryLayer.Fields.Add("CV_TURBO_GUID");
            QueryLayer.Fields.Add("HAS_ATTACHMENT");
            QueryLayer.Fields.Add("CVSTUB");
            QueryLayer.Fields.Add("DATA_TYPE");

            // showFilesOnly is read from ExtendedSearchParameters at this point, so a value stored
            // later does not affect which fields were added.
            if (IsCloudMode && !showFilesOnly)
            {
                // In cloud+emails mode all documents are indexed with a file extension of .docx, thus for emails we skip the file extension field which is non existent and a potential solr query failure
            }
            else
            {
                QueryLayer.Fields.Add("EXT_NAME");
            }
            // Healthcare and dynamic fields exclude each other: with enableHealthcare set, dynamic
            // display columns are not added even if enableDynamicSearchFields is also true.
            if (enableHealthcare)
            {
                QueryLayer.Fields.Add("dicom_val_institutionname");
                QueryLayer.Fields.Add("dicom_val_patientname");
                QueryLayer.Fields.Add("dicom_val_patientsex");
                QueryLayer.Fields.Add("dicom_val_studyid");
                QueryLayer.Fields.Add("dicom_val_studydescription");
                QueryLayer.Fields.Add("dicom_val_seriesnumber");
                QueryLayer.Fields.Add("dicom_date_val_patientbirthdate");
                QueryLayer.Fields.Add("dicom_val_modality");
                QueryLayer.Fields.Add("dicom_date_val_acquisitiondate");
                QueryLayer.Fields.Add("dicom_val_windowwidth");
                QueryLayer.Fields.Add("dicom_val_windowcenter");
                QueryLayer.Fields.Add("dicom_val_manufacturermodelname");
                QueryLayer.Fields.Add("dicom_val_slicethickness");
                QueryLayer.Fields.Add("dicom_val_slicelocation");
            }
            else if (enableDynamicSearchFields)
            {
                List<string> dynamicDisplayFields = GetDynamicDisplayColumns();
                // A null or empty result from GetDynamicDisplayColumns adds nothing.
                if (dynamicDisplayFields != null && dynamicDisplayFields.Count > 0)
                {
                    QueryLayer.Fields.AddRange(dynamicDisplayFields);
                }
            }

            QueryLayer.Fields.Add("FROM_DISPLAY");
            QueryLayer.Fields.Add("TO_DISPLAY");
            QueryLayer.Fields.Add("CC_DISPLAY");
            // The BCC display field names come from AddBCCDisplayFields, called at this point so
            // they fall between CC_DISPLAY and CUSTODIAN.
            AddBCCDisplayFields();
            QueryLayer.Fields.Add("CUSTODIAN");
            QueryLayer.Fields.Add("REFCOPY_GUID");
            QueryLayer.Fields.Add("REFCOPY_APPTYPE");

            // DELIVEREDTIME is requested only when this discovery-search setting allows it.
            if (CanQueryLNNameServersForDiscoverySearch)
            {
                QueryLayer.Fields.Add("DELIVEREDTIME");
            }

            // These fields are fetched only for requests whose compliance mode has the CaseManager
            // flag set.
            if (IsCaseManagerRequest)
            {
                QueryLayer.Fields.Add("CM_DEFINITIONID");
                QueryLayer.Fields.Add("CM_SRC_CLIENTID");
                QueryLayer.Fields.Add("CM_SRC_CLIENTNAME");
                QueryLayer.Fields.Add("TAG_IDS");
            }
        }
        /// <summary>
        /// The getter returns false when the key is absent. Otherwise it converts only the first
        /// list element. The setter always writes a single element, so that element exists whenever
        /// the setter stored the key.
        /// </summary>
        protected override bool showEmailsOnly
        {
            get
            {
                bool emailsOnly = false;
                if (QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.showOnlyEmails.ToString()))
                {
                    emailsOnly = SearchUtils.ConvertParamValueToBool(QueryLayer.ExtendedSearchParameters[ExtendedParams.showOnlyEmails.ToString()][0]);
                }
                return emailsOnly;
            }
            set
            {
                // For Exchange virtual cloud, set showEmailsOnly to true
                bool shouldShowEmailsOnly = value || SearchUtils.IsExchangeVirtualCloud(searchRequest);
                // The stored text is bool.ToString(), "True" or "False", and it replaces any
                // earlier list. For example, setting false on an Exchange virtual cloud request
                // stores "True", so the getter then returns true.
                List<string> emailsOnlyValue = new List<string>() { shouldShowEmailsOnly.ToString() };
                QueryLayer.ExtendedSearchParameters[ExtendedParams.showOnlyEmails.ToString()] = emailsOnlyValue;
            }
        }

        /// <summary>
        /// Works like showEmailsOnly: a missing key reads as false, and otherwise the first stored
        /// element is converted.
        /// </summary>
        protected override bool showFilesOnly
        {
            get
            {
                bool filesOnly = false;
                if (QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.showOnlyFiles.ToString()))
                {
                    filesOnly = SearchUtils.ConvertParamValueToBool(QueryLayer.ExtendedSearchParameters[ExtendedParams.showOnlyFiles.ToString()][0]);
                }
                return filesOnly;
            }
            set
            {
                // For Exchange virtual cloud, set showFilesOnly to false
                bool shouldShowFilesOnly = value && !SearchUtils.IsExchangeVirtualCloud(searchRequest);
                // On an Exchange virtual cloud request, setting true stores "False". In cloud
                // mode, AddResultFieldNames then leaves out EXT_NAME.
                List<string> filesOnlyValue = new List<string>() { shouldShowFilesOnly.ToString() };
                QueryLayer.ExtendedSearchParameters[ExtendedParams.showOnlyFiles.ToString()] = filesOnlyValue;
            }
        }

        /// <summary>
        /// Does nothing when the setting is null or empty, or in cloud mode. Otherwise it parses
        /// one "field:method" pair per line and passes the pairs to QueryLayer.
        /// </summary>
        private void setFacetDefaultMethods()
        {
            // set facet query methods
            if (!string.IsNullOrEmpty(FacetMethodFieldSetting))
            {
                bool bSetFacetMethod = true;
                if (IsCloudMode)
                {
                    // In cloud mode if we set the default method as enum even for match_and (AND) conditions, it throws exception
                    bSetFacetMethod = false;
                }

                if (bSetFacetMethod)
                {
                    Dictionary<string, string> fieldMethods = new Dictionary<string, string>();
                    //fName1:fMethod1
                    //fName2:fMethod2
                    string[] lines = FacetMethodFieldSetting.Split(System.Environment.NewLine.ToCharArray());
                    if (lines != null && lines.Length > 0)
                    {
                        foreach (string line in lines)
                        {
                            // For "a:b:c" the pair is "a" and "b", and the remaining text is
                            // ignored. A line without a colon gives one element and is skipped.
                            string[] pair = line.Split(":".ToCharArray());
                            if (pair != null && pair.Length >= 2)
                            {
                                // Dictionary.Add throws ArgumentException when the same field name
                                // appears on two lines.
                                fieldMethods.Add(pair[0], pair[1]);
                            }
                        }

                        if (fieldMethods.Count > 0)
                        {
                            // The dictionary is passed only if at least one valid pair was parsed.
                            // Otherwise QueryLayer is left unchanged.
                            QueryLayer.setFacetDefaultMethods(fieldMethods);
                        }
                    }
                }
            }
        }
    }
}
