/*
 * Bridges incoming browse and find requests to a separate browse service that exchanges XML
 * messages, and lists the clients and contents a user may browse. The constructor builds one
 * outgoing request into browseReq or findReq and copies header values into instance fields.
 * doWebService then logs in with stored master credentials, checks the site mode and the user's
 * client access, and can check for renamed mailboxes before forwarding the request. It copies the
 * service's answer into serviceResp. Every message goes through sendRequest, which turns error
 * replies into entries of serviceResp.errList, while getBrowseClientsContents reads database rows
 * on its own and groups them by application type and client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using DM2WebDB;
using System.ServiceModel;
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using static com.pelvevel.biz.legacy.GlobalInitializer;
using XmlManagedMsg;
using DM2WebLib;
using databrowseDataContract;
using com.pelvevel.biz.legacy;
using System.Threading;

namespace com.pelvevel.biz.browse
{
	public class BrowseImpl : IBrowse
	{
        /// <summary>
        /// Token that GetFullDisplayName splits on; GetContentName produces it from the CV0X12 form
        /// found in stored content.
        /// </summary>
        public const string CVX12_DELIMITER = "CVX12";
        /// <summary>
        /// GetContentName converts the CV0X15 form to this value for some email contents.
        /// </summary>
        public const string CVX15_DELIMITER = "CVX15";
        protected string INVALID_X12_CHAR = "\x12";
        protected string INVALID_X15_CHAR = "\x15";
        /// <summary>
        /// Joins the two full display names in each nameChangeList entry built by
        /// checkMBRenameExists; GetContentName rewrites it to CVX15.
        /// </summary>
        protected const string CVX015_DELIMITER = "CV0X15";
        /// <summary>
        /// Separator as it appears in raw content rows: GetDisplayName splits on it, GetContentName
        /// rewrites it to CVX12, and GetFullDisplayName writes it back between the rebuilt parts.
        /// </summary>
        protected const string CVX012_DELIMITER = "CV0X12";
        public const string XML_ENCODE_VALID_X12_CHAR = "|#12!";
        protected const string VALID_X12_CHAR = "&0x12;";
        protected const string VALID_X15_CHAR = "&0x15;";

		/// <summary>
		/// Sets up nothing: serviceResp, the service client and both requests stay null, so
		/// doWebService needs the other constructor, while getBrowseClientsContents works with
		/// either.
		/// </summary>
		public BrowseImpl() {}

        /// <summary>
        /// initializeBrowseConnector creates serviceResp and the service client before either
        /// builder runs; as shown it returns true, so one of the two builders always runs.
        /// </summary>
        public BrowseImpl(DM2ContentIndexingDataContract.WebServiceReq _browseReq)
		{
            if (initializeBrowseConnector())
			{
                // The same flag is copied into the isFindReq field by createHeader, and the rest
                // of the class reads that field.
                if (_browseReq.isFindReq)
                {
                    createFindServiceRequest(_browseReq);
                }
                else
                {
                    createBrowseServiceRequest(_browseReq);
                }
			}
		}

        /// <summary>
        /// Runs the whole exchange for the request built in the constructor and returns
        /// serviceResp, holding either the service's answer or the errors gathered on the way;
        /// exceptions are reported as error 1003 rather than thrown.
        /// </summary>
        public DM2ContentIndexingDataContract.WebServiceResp doWebService()
        {
			const string methodName = "BrowseImpl:doWebService";			
			try
			{
                // Sends the logging setup message before login; if it fails, the failure is only
                // logged and does not stop the request.
                initLogging();
                // login runs first, and the error-count check then also stops the request if
                // login, the logging call or anything else already put an error in serviceResp.
                if (login() && (serviceResp.errList.Count == 0))
                {
                    // Either built request passes this check; a request with neither gets error
                    // 9213.
                    if (browseReq != null || (isFindReq && (findReq != null)))
                    {                        
                        // validateRequest also fills renamedMailBoxList through hasClientAccess,
                        // and the duplicate check below reads that list, so this call must come
                        // first.
                        isValid = validateRequest();                        
                        if (isValid)
                        {                            
                            var skipRequest = false;
                            // Result 1 means several mailboxes matched and were listed in
                            // serviceResp.nameChangeList; 2 means the check failed with an error
                            // recorded. Both skip forwarding, while 0 forwards the request,
                            // possibly with a corrected source path.
                            if (doCheckDuplicate)
                            {
                                getLogger().DebugLvl(methodName, 4, "Check for rename Mailbox exists");
                                int result = checkMBRenameExists();
                                switch (result)
                                {
                                    case 1:
                                    case 2:
                                        {
                                            skipRequest = true;
                                            break;
                                        }
                                }
                            }                            
                            if (!skipRequest)
                            {
                                // findData or browseData copies the service's reply into
                                // serviceResp; their boolean only feeds the log line below.
                                var isSuccess = isFindReq ? findData() : browseData();	
                            
                                getLogger().DebugLvl(methodName, 3, "Method [{0}] returned [{1}]", (isFindReq?"Find": "Browse"), isSuccess);				
                            }
                        }
                        else
                        {
                            const string validationFailed = @"The request validation failed.See logs for details";
                            getLogger().DebugLvl(methodName, 1, validationFailed);						    						    						    
                            // This generic error is added next to any specific error the
                            // validators already put in the list.
                            serviceResp.errList.Add(new DM2ContentIndexingDataContract.Error { errorCode = 9213, errLogMessage = validationFailed });
                        }
                    }
                    else
                    {
                        var errString = string.Format("Invalid {0} request", (isFindReq ? "Find": "Browse"));

                        getLogger().DebugLvl(methodName, 1, errString);						    						    						    
                        serviceResp.errList.Add(new DM2ContentIndexingDataContract.Error { errorCode = 9213, errLogMessage = errString });
                    }
                }
                else
                {
                    getLogger().DebugLvl(methodName, 2, "Login failed..");
                }
			}
			catch (Exception ex)
			{
                getLogger().logException(methodName, ex);
                // serviceResp must exist here, which the request-taking constructor guarantees.
                serviceResp.errList.Add(AddError(1003, ex.Message, methodName));
			}		
            // VERBOSE is true only when the logger level was exactly 5 when this instance was
            // created.
            if (VERBOSE)
            {
                getLogger().DebugLvl(methodName, 5, "Response : [{0}]", XmlManagedMsg.XMLEncoder.encode(serviceResp));
            }
			return serviceResp;
        }    

        /// <summary>
        /// Lists the clients a user can browse, grouped by application type name, each with its
        /// contents and the ccn and host name from GetCSInfo. It does not use the request built by
        /// the constructor. An exception is only logged: the response is returned without err and
        /// with whatever was filled so far.
        /// </summary>
        public DM2ContentIndexingDataContract.CVBrowseClientResp getBrowseClientsContents(
            DM2ContentIndexingDataContract.BrowseClientRequest request)
        {
            const string methodName = "BrowseImpl:getBrowseClientsContents";
            var clientResp = new DM2ContentIndexingDataContract.CVBrowseClientResp();

            try
            {
                if (VERBOSE)
                {
                    getLogger().DebugLvl(methodName, 5, "BrowseClient  Request  : [{0}]", EncodeWrapper(request));
                }
                
                // A null request or empty userId returns error 1006 and skips both the query and
                // the GetCSInfo lookup.
                if ((request != null) && !string.IsNullOrEmpty(request.userId))
                {
                    var dmSecurity = DM2WebDB.dmSecurity.instance();
                    var dataTable = new DataTable();
                    // Only the first client id is sent to the query; a null or empty list sends 0.
                    var clientId = (request.clientIds != null) && (request.clientIds.Count > 0)
                        ? request.clientIds[0]
                        : 0;
                    // If the site mode is compliance, no need to do email/nfs filtering by using usrName.
                    string mbNfsName = string.Empty;
                    // Compliance mode sends an empty name and filtering flag 0; every other mode
                    // sends the name from getMailBoxOrNFS for the service type and user, with flag
                    // 1.
                    if (request.mode != DM2ContentIndexingDataContract.SiteMode.Compliance)
                    {
                        mbNfsName = BrowseHelper.getMailBoxOrNFS(request.serviceType, request.userId);
                    }

                    int bNeedFiltering = 0;
                    if (request.mode != DM2ContentIndexingDataContract.SiteMode.Compliance)
                    {
                        bNeedFiltering = 1;
                    }

                    // Overwrites the instance mode, which validateRequest and setSrcPath read if
                    // they later run on this instance.
                    mode = request.mode;
                    dataTable = dmSecurity.getBrowseClientsContents(request.userId, request.fromTime,
                        request.toTime, clientId, request.serviceType, mbNfsName, bNeedFiltering);
                    // A null or empty table leaves clientGroupList and processingInfo unset; only
                    // a log line records it.
                    if ((dataTable != null) && (dataTable.Rows != null) && (dataTable.Rows.Count > 0))
                    {                        
                        // One processingInfo object is shared by every group and client built
                        // below, so its counters cover the whole result.
                        var processingInfo = new DM2ContentIndexingDataContract.BrowseProcessingInfo();
                        // Each Select wraps the previous anonymous value under a, so the chain of
                        // a's walks back to the step where a field was added, and the depths in
                        // the Where clause must match those steps. Missing ids read as 0 through
                        // GetValueOrDefault. Rows are dropped when any id is missing or not
                        // positive, whichAppType gives an empty name, or content is blank. The
                        // rows left are grouped by app type name, one BrowseClientGroup per name.
                        clientResp.clientGroupList = dataTable.Rows.Cast<DataRow>()
                        .Select(row =>
                            new {row, appTypeId = row.Field<int?>(BrowseClientColumns.appTypeId.ToString()).GetValueOrDefault()})
                        .Select(a =>
                            new {a, clientId = a.row.Field<int?>(BrowseClientColumns.clientId.ToString()).GetValueOrDefault()})
                        .Select(a =>
                            new {a, instanceId = a.a.row.Field<int?>(BrowseClientColumns.instanceId.ToString()).GetValueOrDefault()})
                        .Select(a =>
                            new {a, backupsetId = a.a.a.row.Field<int?>(BrowseClientColumns.backupsetId.ToString()).GetValueOrDefault()})
                        .Select(a =>
                            new {a, subClienItId = a.a.a.a.row.Field<int?>(BrowseClientColumns.subClientId.ToString()).GetValueOrDefault()})
                        .Select(a =>
                            new {a, szContent = a.a.a.a.a.row.Field<String>(BrowseClientColumns.contents.ToString())})
                        .Select(a =>
                            new {a, szAppTypeName = whichAppType(a.a.a.a.a.a.appTypeId)})
                        .Where(a => 
                            (a.a.a.a.a.a.a.appTypeId > 0) 
                            && (!string.IsNullOrEmpty(a.szAppTypeName)) 
                            && (a.a.a.a.a.a.clientId > 0)
                            && (a.a.a.a.a.instanceId > 0)
                            && (a.a.a.a.backupsetId > 0)
                            && (a.a.a.subClienItId > 0)
                            && (!string.IsNullOrEmpty(a.a.szContent))
                            && (a.a.szContent.Trim().Length > 0))
                        .GroupBy(a => a.szAppTypeName, a => a.a.a.a.a.a.a.row)
                        .Select(appTypeGroup => new DM2ContentIndexingDataContract.BrowseClientGroup
                            {
                                appTypeName = appTypeGroup.Key,
                                clients = GetClientList(appTypeGroup, request.ignoreContents, processingInfo)
                            }).ToList();
                        // Set only when rows were found; the counters in it were filled while the
                        // groups were built.
                        clientResp.processingInfo = processingInfo;
                    }
                    else
                    {
                        getLogger().DebugLvl(methodName, 2, "BrowseClient dataTable for userGuid : [{0}] is empty", request.userId);
                    }

                    // The ccn and host name are looked up even when the table was empty; if
                    // GetCSInfo fails, those fields keep their defaults.
                    var bDmClient = new DM2WebDB.dmClient();
                    var strCSHostName = string.Empty;
                    var lCommcellNo = -1;
                    if (bDmClient.GetCSInfo(ref lCommcellNo, ref strCSHostName))
                    {
                        clientResp.ccn = lCommcellNo;
                        clientResp.csHostName = strCSHostName;       
                    }
                    else
                    {
                        getLogger().DebugLvl(methodName, 2, "Could not fetch CCN number and host name");             
                    }
                }
                else
                {
                    clientResp.err = AddError(1006, "Request is null or the userId is empty", methodName);
                }
            }
            catch (Exception ex)
            {
                // Only logged; the response goes back without an err entry.
                getLogger().logException(methodName, ex);               
            }
            if (VERBOSE)
            {
                getLogger().DebugLvl(methodName, 5, "BrowseClient Response  : [{0}]", EncodeWrapper(clientResp));
            }

            return clientResp;
        }

        /// <summary>
        /// Tells the browse service which log level to use, derived from this process's own logger
        /// level, with output to its console logger.
        /// </summary>
        private void initLogging()
		{
            const string methodName = "BrowseImpl:initLogging";
            try
            {                
                var setLog = new DM2ContentIndexingDataContract.SetWebServiceLogging
						 {
                             logLevel = GetLogLevel(),
                             logMode = DM2ContentIndexingDataContract.WebServiceLogMode.ConsoleLogger
						 };
               
                // Goes through sendRequest, so a failed reply adds to serviceResp.errList, and
                // doWebService then stops after login.
                sendRequest(setLog);
            }
            catch (Exception ex)
            {
                getLogger().DebugLvl(methodName, 1, "Unable to initalize the browse service logger");
                getLogger().logException(methodName, ex);
            }
        }

        /// <summary>
        /// Maps local levels 0 to 5 one-to-one onto service levels; above 5 caps at DebugLevel4,
        /// and negative values fall through to ErrorLevel. Example: local level 3 gives
        /// DebugLevel2.
        /// </summary>
        private DM2ContentIndexingDataContract.WebServiceLogLevel GetLogLevel()
        {
            var ll = getLogger().GetLogLevel();
            if (ll > 5)
            {
                return DM2ContentIndexingDataContract.WebServiceLogLevel.DebugLevel4;
            }
            switch (ll)
            {
                case 0:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.ErrorLevel;
                case 1:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.ErrorLevel1;
                case 2:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.DebugLevel1;
                case 3:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.DebugLevel2;
                case 4:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.DebugLevel3;
                case 5:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.DebugLevel4;
                default:
                    return DM2ContentIndexingDataContract.WebServiceLogLevel.ErrorLevel;
            }
        }

		/// <summary>
		/// Copies the caller's header into the service header and also sets the instance fields
		/// that drive the rest of the flow: isFindReq, serviceType, doCheckDuplicate, mbGuid,
		/// commcellNo and mode. With a null request or header, an empty header is returned and
		/// those fields keep their initial values.
		/// </summary>
		private WebServiceBrowseHeader createHeader(DM2ContentIndexingDataContract.WebServiceReq _browseReq)
		{
			var myHeader = new WebServiceBrowseHeader();
			const string methodName = "BrowseImpl:createHeader";
            if ((_browseReq != null) && (_browseReq.header != null))
			{
                myHeader.impersonateUserToken = _browseReq.header.impersonateUserToken;
                myHeader.fromTime = _browseReq.header.fromTime;
                myHeader.toTime = _browseReq.header.toTime;
                myHeader.clientName = _browseReq.header.clientName;
                myHeader.clientId = _browseReq.header.clientId;
                myHeader.instanceId = _browseReq.header.instanceId;
                myHeader.appTypeId = _browseReq.header.appTypeId;
                myHeader.backupSetId = _browseReq.header.backupSetId;
                // An empty host name falls back to the configured host from dmConf.
                myHeader.csHostName = !string.IsNullOrEmpty(_browseReq.header.csHostName)
                                          ? _browseReq.header.csHostName
                                          : DM2WebLib.dmConf.getCommServHostName();
                // csId carries the raw number even when it is 0 or negative, while commcellNo
                // below turns those into -1 for the login request.
                myHeader.csId = _browseReq.header.commcellNo.ToString();
                commcellNo = _browseReq.header.commcellNo > 0
                                 ? _browseReq.header.commcellNo
                                 : -1;
                isFindReq = _browseReq.isFindReq;
                serviceType = _browseReq.header.serviceType;
                doCheckDuplicate = _browseReq.header.doCheckDuplicate;
                mbGuid = _browseReq.header.mbGuid;
                // An unset mode, the enum's default value, becomes EndUser, so validation and
                // source-path selection get EndUser rather than that default.
                if (_browseReq.header.mode == default(DM2ContentIndexingDataContract.SiteMode))
                {
                    getLogger().DebugLvl(methodName, 4, "Defaulting browse to Enduser mode");
                    mode = DM2ContentIndexingDataContract.SiteMode.EndUser;
                }
                else
                {
                    mode = _browseReq.header.mode;
                }
            }
            else
            {
                getLogger().DebugLvl(methodName, 1, "Request Header object is null or empty");
            }
			return myHeader;
		}

        /// <summary>
        /// Virtual so a subclass can shape the browse request. browseReq is assigned before it is
        /// filled, so if a later step throws, browseReq keeps a partly filled request and the
        /// exception is only logged.
        /// </summary>
        protected virtual void createBrowseServiceRequest(DM2ContentIndexingDataContract.WebServiceReq _browseReq)
		{
			const string methodName = "BrowseImpl:createBrowseServiceRequest";
			
            try
            {
                var browseServiceReq = new WebServiceBrowseReq();
                browseReq = browseServiceReq;
                browseServiceReq.header = createHeader(_browseReq);
				browseServiceReq.advanced = new WebServiceBrowseAdvanced();
                // viewAllVersion is set only when the caller marked the field as specified;
                // otherwise the advanced object keeps its default.
                if (_browseReq.isViewVersionsReqFieldSpecified)
                {
                    browseServiceReq.advanced.viewAllVersion = _browseReq.isViewVersionsReq;
                }
				browseServiceReq.pageSize = _browseReq.pageSize;
				browseServiceReq.currentPage = _browseReq.currentPage;
				// No advanced options means an empty source path; the mode hooks called through
				// setSrcPath can still change it before sending.
				browseServiceReq.srcPath = _browseReq.browseAdvanced != null ? _browseReq.browseAdvanced.srcPath : string.Empty;

			    getLogger().DebugLvl(methodName, 4, "Browsing data of Client:[{0}] CS:[{1}] and CCN:[{2}]",
					         		 browseServiceReq.header.clientName,
					         		 browseServiceReq.header.csHostName,
					         		 commcellNo);
			}
			catch ( Exception ex )
			{
				getLogger().logException(methodName, ex);
			}
            if (VERBOSE)
            {
                getLogger().DebugLvl(methodName, 5, "The Browse Request Received from Client: [{0}]", XmlManagedMsg.XMLEncoder.encode(_browseReq));
                getLogger().DebugLvl(methodName, 5, "The transformed Request to be sent to Browse Service : [{0}]", XmlManagedMsg.XMLEncoder.encode(browseReq));                
            }
		}

	    /// <summary>
	    /// Counterpart for find requests, following the same order: findReq is assigned first, then
	    /// paging, the header from createHeader, and file and mail options converted between
	    /// contract types.
	    /// </summary>
	    protected virtual void createFindServiceRequest(DM2ContentIndexingDataContract.WebServiceReq serviceReq)
        {
            const string methodName = "BrowseImpl:createFindServiceRequest";			
            try
            {
                var findServiceReq = new WebServiceFindReq();
                findReq = findServiceReq;

                findServiceReq.pageSize = serviceReq.pageSize;
                findServiceReq.currentPage = serviceReq.currentPage;
                findServiceReq.header = createHeader(serviceReq);

                if (serviceReq.findFiles != null)
                {
                    // GenericConverter maps the client contract type to the service type; the as
                    // cast leaves files null if the result is of another type.
                    findServiceReq.files = global::com.pelvevel.biz.common.GenericConverter.Convert(serviceReq.findFiles, typeof(DM2ContentIndexingDataContract.WebFindFilesOption), typeof(WebServiceFindFilesOption)) as WebServiceFindFilesOption;
                }
                if (serviceReq.findMails != null)
                {
                    findServiceReq.mails = global::com.pelvevel.biz.common.GenericConverter.Convert(serviceReq.findMails, typeof(DM2ContentIndexingDataContract.WebFindMailsOption), typeof(WebServiceFindMailsOption)) as WebServiceFindMailsOption;
                }
               
                // Advanced options come from two optional sources: browse switches from
                // browseAdvanced and search switches from findAdvanced.
                findServiceReq.advanced = new WebServiceFindAdvancedOption();
                if (serviceReq.isViewVersionsReqFieldSpecified)
                {
                    findServiceReq.advanced.viewAllVersion = serviceReq.isViewVersionsReq;
                }
                if (serviceReq.browseAdvanced != null)
                {
                    findServiceReq.advanced.browseOnlyVolumes = serviceReq.browseAdvanced.browseOnlyVolumes;
                    findServiceReq.advanced.copyPrecedence = serviceReq.browseAdvanced.copyPrecedence;
                    findServiceReq.advanced.imageBrowsing = serviceReq.browseAdvanced.imageBrowsing;
                    findServiceReq.advanced.includeAgedData = serviceReq.browseAdvanced.includeAgedData;
                    findServiceReq.advanced.useExactIndex = serviceReq.browseAdvanced.useExactIndex;
                }
	            if (serviceReq.findAdvanced != null)
	            {
		            findServiceReq.advanced.caseInSensitive = serviceReq.findAdvanced.caseInSensitive;
		            findServiceReq.advanced.sample = serviceReq.findAdvanced.sample;
		            findServiceReq.advanced.owners = serviceReq.findAdvanced.owners;
	            }							
			}
			catch (Exception ex)
			{
				getLogger().logException(methodName, ex);
			}
            if (VERBOSE)
            {
                getLogger().DebugLvl(methodName, 5, "The find Request Received from Client: [{0}]", XmlManagedMsg.XMLEncoder.encode(serviceReq));
                getLogger().DebugLvl(methodName, 5, "The transformed Request to be sent to find Service : [{0}]", XmlManagedMsg.XMLEncoder.encode(findReq));                
            }
		}		

		/// <summary>
		/// Lets the mode hooks adjust browseReq, sends it, and copies items, paging, path and
		/// errors from the reply into serviceResp. Returns false only after an exception; a null
		/// reply, already turned into errors by sendRequest, still returns true.
		/// </summary>
		private bool browseData()
		{
			const string methodName = "BrowseImpl:browseData";
			var browseStatus = true;
			try
			{
				modifyRequest();
                var response = sendRequest(browseReq);
				if (response != null)
				{
					// A direct cast: a reply of another type throws and ends in the catch as error
					// 1003.
					var localResp = (DM2ContentIndexingDataContract.WebBrowseResp)response;
                    if (VERBOSE)
                    {
                        getLogger().DebugLvl(methodName, 5, "Response sent to client:[{0}]", XmlManagedMsg.XMLEncoder.encode(localResp));
                    }
                    serviceResp.browseItem = localResp.browseItem;
					// Replaces the error list gathered so far, including any error setSrcPath
					// added, with the service's own list.
					serviceResp.errList = localResp.errList;
                    serviceResp.pagingInfo = localResp.pagingInfo;
                    serviceResp.requestedSrcPath = localResp.requestedSrcPath;
				}
			}
			catch (Exception ex)
			{
				getLogger().logException(methodName, ex);
                serviceResp.errList.Add(AddError(1003, ex.Message, methodName));
				browseStatus = false;
			}
			return browseStatus;
		}

        /// <summary>
        /// Same as browseData for findReq, but with no modifyRequest step and a type check, so a
        /// reply of another type is ignored instead of throwing.
        /// </summary>
        private bool findData()
		{
			const string methodName = "BrowseImpl:findData";
			var findStatus = true;
			try
			{
				var response = sendRequest(findReq);
				if (response != null && response is DM2ContentIndexingDataContract.WebFindResp)
				{
					var localResp = response as DM2ContentIndexingDataContract.WebFindResp;
                    if (VERBOSE)
                    {
                        getLogger().DebugLvl(methodName, 5, "Response sent to client:[{0}]", XmlManagedMsg.XMLEncoder.encode(localResp));
                    }
                    serviceResp.browseItem = localResp.browseItem;
					serviceResp.errList = localResp.errList;
                    serviceResp.pagingInfo = localResp.pagingInfo;
                    serviceResp.requestedSrcPath = localResp.requestedSrcPath;
				}
			}
			catch (Exception ex)
			{
				getLogger().logException(methodName, ex);
                serviceResp.errList.Add(AddError(1003, ex.Message, methodName));
				findStatus = false;
			}
			return findStatus;
		}

        /// <summary>
        /// Result of the last validateRequest call, stored by doWebService.
        /// </summary>
        private bool isValid;

		/// <summary>
		/// Find requests skip the mode checks. Browse requests go to the virtual validator for
		/// their mode, and any mode other than Compliance or EndUser gets error 9214.
		/// </summary>
		private bool validateRequest()
		{
			const string methodName = "BrowseImpl:validateRequest";
            var isvalid = false;

            if (isFindReq)
            {
                isvalid = true;
            }
            else  if (mode == DM2ContentIndexingDataContract.SiteMode.Compliance)
			{
                isvalid = validateComplianceMode();
			}
            else if (mode == DM2ContentIndexingDataContract.SiteMode.EndUser)
            {
                isvalid = validateEndUserMode();
            }
			else
			{
                var errString = string.Format("The current mode:[{0}] is unsupported for browse", mode.ToString());                
                serviceResp.errList.Add(new DM2ContentIndexingDataContract.Error { errorCode = 9214, errLogMessage = errString });
				getLogger().DebugLvl(methodName, 1, errString);
                isvalid = false;
			}

            // && short-circuits, so hasClientAccess, and with it the filling of
            // renamedMailBoxList, runs only when the mode check passed.
            return isvalid && hasClientAccess();
		}
		
		/// <summary>
		/// Check this user has browse privileges for the selected client
		/// </summary>
        protected virtual bool hasClientAccess()
		{
            const string methodName = "BrowseImpl:hasClientAccess";
            var hasAccess = false;

            WebServiceBrowseHeader browseHeader = null;
            // Takes the header from whichever request is active; with none, access is denied and
            // the name in the log reads [EMPTY/NULL].
            if (isFindReq)
            {
                browseHeader = findReq != null ? findReq.header: null;
            }
            else
            {
                browseHeader = browseReq != null ? browseReq.header : null;
            }

            var clientName = (browseHeader != null) ? browseHeader.clientName : "[EMPTY/NULL]";
		    if (browseHeader != null)
		    {
                var dmSecurity = DM2WebDB.dmSecurity.instance();
                var dataTable = new DataTable();
                // EndUser mode asks the database to filter by the user; other modes send 0.
                var needFiltering = (mode == DM2ContentIndexingDataContract.SiteMode.EndUser) ? 1 : 0;
                var mbNfsName = string.Empty;
                var isFromDuplicateMB = false;
                // With duplicate checking on and a guid given, the guid itself is the name filter
                // and the matching rows are kept for checkMBRenameExists. Otherwise serviceType 1
                // sends no name, and other types derive one from the impersonated user.
                if (!string.IsNullOrEmpty(mbGuid) && doCheckDuplicate)
                {
                    mbNfsName = mbGuid;
                    isFromDuplicateMB = true;
                    getLogger().DebugLvl(methodName, 3, "Input MBGuid is not null. mbGuid:[{0}]", mbGuid);
                }
                else
                {
                    mbNfsName = serviceType == 1 ? string.Empty : BrowseHelper.getMailBoxOrNFS(serviceType, browseHeader.impersonateUserToken);
                }
                dataTable = dmSecurity.getBrowseClientsContents(browseHeader.impersonateUserToken, browseHeader.fromTime, browseHeader.toTime, browseHeader.clientId, serviceType, mbNfsName, needFiltering);
				if ((dataTable != null) && (dataTable.Rows != null) && (dataTable.Rows.Count > 0))
		        {
                    // Access is granted when the query returns any row for this user, client and
                    // time range.
                    hasAccess = true;

                    getLogger().DebugLvl(methodName, 3, "User has valid client");
                    if (isFromDuplicateMB)
                    {
                        // Only rows with a positive email app type are kept; checkMBRenameExists
                        // treats one kept row as a path check and more than one as a list for the
                        // caller.
                        this.renamedMailBoxList = dataTable.Rows.Cast<DataRow>()
                        .Select(row =>
                            new { row, appTypeId = row.Field<int?>(BrowseClientColumns.appTypeId.ToString()).GetValueOrDefault() })
                        .Where(a =>
                            (a.appTypeId > 0)
                            && (DM2WebLib.Utilities.isEmailTypeIDA(a.appTypeId)))
                        .Select(a => a.row)
                        .ToList();
                        getLogger().DebugLvl(methodName, 3, "CacheDatatable is true. Total Count on renamedMailBoxList is [{0}]", 
                            this.renamedMailBoxList != null ? this.renamedMailBoxList.Count : 0);
                    }
		        }
                else
                {
                    getLogger().DebugLvl(methodName, 3, "DataTable returned is null or no rows found for user : [{0}] with clientId : [{1}]", browseHeader.impersonateUserToken, browseHeader.clientId);
                }
		    }


            if (!hasAccess)
			{
				getLogger().DebugLvl(methodName, 1, "***ERROR***:The User does not have browse privileges for client:[{0}]", clientName);
			}
			return hasAccess;
		}

        /// <summary>
        /// Returns 0 to go on, 1 when several mailboxes matched and were listed for the caller, and
        /// 2 when the header is missing or an exception occurred. Returns 0 whenever
        /// renamedMailBoxList is empty or was never filled by hasClientAccess.
        /// </summary>
        private int checkMBRenameExists()
	    {
            const string methodName = "BrowseImpl:checkMBRenameExists";
            int returnVal = 0;
            try
            {
                if ((this.renamedMailBoxList == null) || (this.renamedMailBoxList.Count <= 0))
                {
                    getLogger().DebugLvl(methodName, 2, "No data rows exists..");
                    return 0;
                }

                WebServiceBrowseHeader browseHeader = null;
                var srcContent = string.Empty;
                // Find requests compare the mailbox path from the mail options; browse requests
                // compare srcPath.
                if (isFindReq && (findReq != null))
                {
                    browseHeader = findReq.header;
                    srcContent = findReq.mails != null ? findReq.mails.mailBoxPath : string.Empty;                    
                }
                else if (browseReq != null)
                {
                    browseHeader = browseReq.header;
                    srcContent = browseReq.srcPath;
                }
                if (browseHeader != null)
                {
                    var appType = browseHeader.appTypeId;
                    getLogger().DebugLvl(methodName, 5, "AppType - {0}, Input SrcContent - {1}", appType, srcContent);
                    // A non-email app type or an empty path returns 0 and changes nothing.
                    if ((DM2WebLib.Utilities.isEmailTypeIDA(appType)) && (!string.IsNullOrEmpty(srcContent)))
                    {
                        /*
                         * If there are more than 1 duplicates, then prompt the user with duplicate Mailboxes.
                         * If there is only 1 Row, it could be the active Mb, or could be a different Mailbox with the same MB guid.
                         * In that case, if the active MB does not match the contents of this  SRC path, then, we need to auto adjust the src Path.
                         */
                        if (this.renamedMailBoxList.Count == 1)
                        {
                            // A null cell becomes empty; GetContentName turns its \MB or /mail
                            // prefix into the MailBox form so it can be compared with the caller's
                            // path.
                            var content = (this.renamedMailBoxList[0][BrowseClientColumns.contents.ToString()] ?? string.Empty).ToString();
                            getLogger().DebugLvl(methodName, 4, "Content Object retuned from stored procedure : [{0}]", content);
                            content = GetContentName(content, appType);                            
                            getLogger().DebugLvl(methodName, 4, "Modified Content Name : [{0}]", content);
                            // Example: stored \MB\alias becomes \MailBox\alias. A path
                            // \MailBox\alias\Inbox starts with it and is kept, while
                            // \MailBox\other\Inbox is replaced by \MailBox\alias as a whole,
                            // dropping the deeper part.
                            if (srcContent.StartsWith(content, StringComparison.InvariantCultureIgnoreCase))
                            {
                                getLogger().DebugLvl(methodName, 4, "Input Path contains the path returned from Stored procedure");
                            }
                            else
                            {
                                getLogger().DebugLvl(methodName, 3, "Input Path and path from Sp are different. Assigning the request with new path");
                                if (isFindReq)
                                {
                                    // mails is non-null here because srcContent was taken from it
                                    // and is not empty.
                                    findReq.mails.mailBoxPath = content;
                                }
                                else
                                {
                                    browseReq.srcPath = content;
                                }
                            }
                        }
                        // Show user with different Mailboxes.
                        else
                        {
                            // Each kept row becomes a Contents entry whose displayName joins the
                            // full display name of the caller's path and that of the row,
                            // separated by CV0X15, so one entry carries both names.
                            serviceResp.nameChangeList = this.renamedMailBoxList
                .Select(row => new { row, appTypeId = row.Field<int?>(BrowseClientColumns.appTypeId.ToString()).GetValueOrDefault() })
                .Select(a => new { a, content = a.row.Field<String>(BrowseClientColumns.contents.ToString()) })
                .Select(a => new { a, cntName = GetContentName(a.content, a.a.appTypeId) })
                .Select(a => new DM2ContentIndexingDataContract.Contents
                {
                    clientId = a.a.a.row.Field<int?>(BrowseClientColumns.clientId.ToString()).GetValueOrDefault(),
                    appTypeId = a.a.a.appTypeId,
                    instanceId = a.a.a.row.Field<int?>(BrowseClientColumns.instanceId.ToString()).GetValueOrDefault(),
                    backupSetId = a.a.a.row.Field<int?>(BrowseClientColumns.backupsetId.ToString()).GetValueOrDefault(),
                    subclientId = a.a.a.row.Field<int?>(BrowseClientColumns.subClientId.ToString()).GetValueOrDefault(),
                    name = a.cntName,
                    displayName = string.Format("{0}{1}{2}", GetFullDisplayName(srcContent, appType), CVX015_DELIMITER, GetFullDisplayName(a.cntName, a.a.a.appTypeId)),
                    mbGuid = a.a.a.row.Field<string>(BrowseClientColumns.MB_NFS_Guid.ToString())
                })
                .ToList();                            
                            getLogger().DebugLvl(methodName, 4, "Total Name changes is [{0}]", serviceResp.nameChangeList.Count);
                            // There are multiple Duplicate Mailboxes
                            returnVal = 1;
                        }
                    }
                    else
                    {
                        getLogger().DebugLvl(methodName, 5, "AppType is not Email or the srcPath is null/Empty");
                    }
                }
                else
                {                    
                    // Return value 2 makes doWebService skip forwarding; error 1002 explains why.
                    const string errString = "Header object is null";                    
                    serviceResp.errList.Add(AddError(1002, errString, methodName));
                    returnVal = 2;
                }
            }
            catch (Exception ex)
            {
                // The method name is put in the message as well, so the caller can tell where
                // error 9212 came from.
                serviceResp.errList.Add(AddError(9212, string.Format("{0}:{1}",methodName, ex.Message), methodName));
                getLogger().logException(methodName, ex);
                returnVal = 2;
            }
            getLogger().DebugLvl(methodName, 5, "Return Value - {0}", returnVal);
            return returnVal;
	    }

        /// <summary>
        /// The base version rejects, so EndUser browse requests fail validation unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual bool validateEndUserMode()
		{
			return false;
		}

		/// <summary>
		/// The base version accepts every compliance request; client access is still checked
		/// afterwards.
		/// </summary>
		protected virtual bool validateComplianceMode()
		{			
			return true;
		}

        /// <summary>
        /// Hook called by setSrcPath before a compliance browse request is sent; empty in the base
        /// class.
        /// </summary>
        protected virtual void setComplianceSrcPath()
		{			
		}

        /// <summary>
        /// Hook for EndUser mode, called the same way; also empty in the base class.
        /// </summary>
        protected virtual void setEndUserSrcPath()
        {            
        }

        /// <summary>
        /// Calls the source-path hook for the current mode; other modes add error 9214, which
        /// browseData's copy of the reply's error list overwrites when a reply arrives.
        /// </summary>
        private void setSrcPath()
		{
			const string methodName = "BrowseImpl:setSrcPath";
			if (mode == DM2ContentIndexingDataContract.SiteMode.Compliance)
			{
			        setComplianceSrcPath();
			}
			else if (mode == DM2ContentIndexingDataContract.SiteMode.EndUser)
			{
			        setEndUserSrcPath();
			}
            else
            {
                var errString = string.Format("Unable to set source path as the current mode:[{0}] is unsupported for browse", mode.ToString());                
                serviceResp.errList.Add(new DM2ContentIndexingDataContract.Error { errorCode = 9214, errLogMessage = errString });
                getLogger().DebugLvl(methodName, 1, errString);
            }
        }

		/// <summary>
		/// Only browse requests get a source-path adjustment; the true it returns is not read by
		/// browseData.
		/// </summary>
		private bool modifyRequest()
		{
            if (browseReq != null)
            {
				setSrcPath();
                browseReq.srcPath = browseReq.srcPath;
			}
  			return true;
		}

		/// <summary>
		/// Fetches a URL with HttpWebRequest and a Timeout of 300000 milliseconds, five minutes,
		/// and returns the body as text; exceptions from GetResponse are not caught here.
		/// </summary>
		private string getBrowseServiceResponse(string url)
		{
			HttpWebResponse response = null;
        	var request = (HttpWebRequest)WebRequest.Create(url);
        	request.Timeout = 300000;
			response = (HttpWebResponse)request.GetResponse();
			return readResponse(response);
		}

		protected bool initializeBrowseConnector()
		{
			var status = true;
			// A fresh serviceResp with an empty error list, so errors from an earlier request
			// never carry over.
			serviceResp = new DM2ContentIndexingDataContract.WebServiceResp {errList = new List<DM2ContentIndexingDataContract.Error>()};

			// Keeps an existing service client and creates one only when none is set.
			if (browseServClient == null)
			{
                browseServClient = new BrowseServiceClient();
            }
			return status;
		}

		/// <summary>
		/// Logs in to the browse service as the master user while impersonating the request's user.
		/// Returns false when there is no reply or the reply's status is false, adding error 1116
		/// with the service's message or a fixed text.
		/// </summary>
		private bool login()
		{
			const string methodName = "BrowseImpl:login";
            var status = true;

            if (masterUserInfo == null)
            {
                // masterUserInfo is static, so the credentials are read once and then shared by
                // every later instance.
                masterUserInfo = getMasterCredentials();
		}

            var loginReq = GetUserCredentialForBrowse();
           
            var response = sendRequest(loginReq);
			if (response == null)
			{
				getLogger().DebugLvl(methodName, 1, "The login to CVBrowse Service failed");
				status = false;
			}
			else
			{
				// A reply of another type makes this cast throw; doWebService catches that as
				// error 1003.
				var loginResp = (DM2ContentIndexingDataContract.WebServiceLoginResp)response;
				if (! loginResp.status )
				{
                    if ((loginResp.error != null) && !string.IsNullOrEmpty(loginResp.error.errLogMessage))
                    {
                        serviceResp.errList.Add(AddError(1116, loginResp.error.errLogMessage, methodName));
			}
			else
			{
                        serviceResp.errList.Add(AddError(1116,
                                        string.Format("{0}:{1}", methodName, "Username/Password are incorrect"),
                                        methodName));
                    }
					status = false;
				}
			}
			return status;
        }

        /// <summary>
        /// Reads the master browse credentials from the security database singleton.
        /// </summary>
        private DM2ContentIndexingDataContract.UserInfo getMasterCredentials()
        {
            return dmSecurity.instance().GetMasterUserCredentialForBrowse();
        }

        /// <summary>
        /// Fills the login request from configuration and masterUserInfo, so login must load
        /// masterUserInfo first. The stored password is decrypted here, and both impersonation
        /// fields take the same header value.
        /// </summary>
        private DM2ContentIndexingDataContract.WebServiceLoginReq GetUserCredentialForBrowse()
        {
            const string methodName = "BrowseImpl:GetUserCredentialForBrowse";
            var loginReq = new DM2ContentIndexingDataContract.WebServiceLoginReq
                {
                    userName = masterUserInfo.aliasName,
                    password = DM2WebLib.dmConf.GetDecryptedPassword(masterUserInfo.password),
                    csHostName = DM2WebLib.dmConf.getCommServHostName(),
                    commcellNo = commcellNo,
                    portNumber = DM2WebLib.dmConf.getEvMgrSPortNumber(),
                    csLoginTimeout = TIMEOUT,
                    impersonateUserTimeout = TIMEOUT
                };
            // Without a header the login goes out without impersonation fields, and only a log
            // line notes it.
            WebServiceBrowseHeader browseHeader = null;
            if (isFindReq)
            {
                browseHeader = findReq != null ? findReq.header: null;
            }
            else
            {
                browseHeader = browseReq != null ? browseReq.header : null;
            }
            if (browseHeader != null)
            {
                loginReq.impersonateUserName = browseHeader.impersonateUserToken;
                loginReq.impersonateUserToken = browseHeader.impersonateUserToken;
            }
            else
            {
                getLogger().DebugLvl(methodName, 2, "Request header is null");
            }
            // Uses the same level mapping as initLogging, so the service logs the login at the
            // level this process uses.
            loginReq.logLevel = GetLogLevel();            
            return loginReq;
        }

		/// <summary>
		/// Encodes the request to XML, sends it through processXmlMessage and decodes the reply
		/// against the two data contract namespaces. An Error reply with a non-zero code is added
		/// to serviceResp.errList, and any Error reply gives null. An exception adds error 9212 and
		/// also gives null, so callers treat null as failure and find the reason in errList.
		/// </summary>
		private object sendRequest(object request)
		{
			const string methodName = "BrowseImpl:sendRequest";
			DM2ContentIndexingDataContract.Error dm2Error = null;
			object objResp = null;
			string reqContent = null;
			string respContent = null;
            try
            {
                reqContent = XmlManagedMsg.XMLEncoder.encode(request);
                // The XML is encoded before the password is overwritten, so the service gets the
                // real password while the log shows XXX; the overwrite also changes the caller's
                // login object.
                if (request is DM2ContentIndexingDataContract.WebServiceLoginReq)
                {
                    var reqwithNoPwd = request as DM2ContentIndexingDataContract.WebServiceLoginReq;
                    reqwithNoPwd.password = "XXX";
                    if (VERBOSE)
                    {
                        getLogger().DebugLvl(methodName, 5, "Sending Request:[{0}]", XmlManagedMsg.XMLEncoder.encode(reqwithNoPwd));
                    }
                }
                else
                {
				    if (VERBOSE)
				    {
                        getLogger().DebugLvl(methodName, 5, "Sending Request:[{0}]", reqContent);
				    }
                }
                // The two DateTime.Now readings give the round trip in milliseconds for the
                // level-2 log line.
                DateTime sendRequestTime = System.DateTime.Now;
                respContent = browseServClient.processXmlMessage(reqContent);

                DateTime receiveRequestTime = System.DateTime.Now;

                getLogger().DebugLvl(methodName, 2, "Browse reponse time :[{0}]ms", (receiveRequestTime - sendRequestTime).TotalMilliseconds);

                // The raw reply is logged at level 5 whether or not VERBOSE is set.
                getLogger().DebugLvl(methodName, 5, "Received Response:[{0}]", respContent);
                objResp = XmlManagedMsg.XMLDecoder.ReadXml(respContent, null, "DM2ContentIndexingDataContract", "IMWSDataContract");
				if ((objResp != null) && (objResp is DM2ContentIndexingDataContract.Error))
				{
					dm2Error = (DM2ContentIndexingDataContract.Error)objResp;
					if (dm2Error.errorCode != 0)
					{
						serviceResp.errList.Add(dm2Error);
					}
                    getLogger().Error(methodName, "The Error returned from browse Service :[{0}]", dm2Error.errorCode);
					// Error replies come back as null, so callers never need to handle an Error
					// object themselves.
					objResp = null;
				}
            }
            catch (Exception ex)
            {
                serviceResp.errList.Add(AddError(9212, string.Format("{0}:{1}", methodName, ex.Message), methodName));
                getLogger().logException(methodName, ex);
            }
			return objResp;
		}

		/// <summary>
		/// Reads the body in 2048-byte chunks until Read returns 0, decoding each chunk as UTF-8
		/// and appending it. Read errors are logged and the text read so far is returned; a
		/// non-null response is closed in the finally block.
		/// </summary>
		private string readResponse(HttpWebResponse response)
		{
			const string methodName = "BrowseImpl:readResponse";
			string strResp = string.Empty;
			var buffer = new StringBuilder(2048);
			try
			{
				var resStream = (response != null) ? response.GetResponseStream() : null;
				var readBytes = new byte[2048];
				if (resStream != null)
				{
					var count = 0;
					try
					{
						do
						{
							count = (resStream != null) ? resStream.Read(readBytes, 0, readBytes.Length) : 0;
							if (count != 0)
							{
                                buffer.Append(Encoding.UTF8.GetString(readBytes, 0, count));
							}
                            getLogger().DebugLvl(methodName, 5, "Reading from sream...");
						} while (count > 0); // any more data to read?
					}
					catch (Exception ioEx)
					{
                        getLogger().DebugLvl(methodName, 1, ioEx.Message);
                        getLogger().logException(methodName, ioEx);
					}
				}
			}
			catch ( Exception ex )
			{
                getLogger().DebugLvl(methodName, 1, ex.Message);
                getLogger().logException(methodName, ex);    
            }
			finally
			{
				if(response != null)
				{
					response.Close();
				}
			}
            getLogger().DebugLvl(methodName, 5, "Reading from stream...Completed");
            strResp = buffer.ToString();
            getLogger().DebugLvl(methodName, 5, strResp);
			return strResp;
		}

		/// <summary>
		/// Joins the configured base location and a relative URI with one slash unless the URI
		/// already starts with one: base B with browse or with /browse gives B/browse. An empty URI
		/// or an empty base is returned as it is, so callers get an empty or null string instead of
		/// a URL.
		/// </summary>
		private string createURL(string browseURI)
		{
			const string methodName = "BrowseImpl:createURL";			
			var url = string.Empty;
            if (string.IsNullOrEmpty(browseURI))
            {
                getLogger().DebugLvl(methodName, 1, "The browser Service is invalid : [{0}]", browseURI);
                return browseURI;                
            }
			var endPointUrl = getBrowseServiceBaseURL();
            if (string.IsNullOrEmpty(endPointUrl))
            {
                getLogger().DebugLvl(methodName, 1, "The browser Service URL from registry is invalid : [{0}]", endPointUrl);
                return endPointUrl;
            }
            if (browseURI.StartsWith("/"))
            {
                url = endPointUrl + browseURI;
            }
            else
            {
                url = endPointUrl + "/" + browseURI;
            }
			getLogger().DebugLvl(methodName, 2, "The browser Service URL : [{0}]", url);            

            return url;
		}

		private string getBrowseServiceBaseURL()
		{
            return DM2WebLib.dmConf.getBrowseServiceLocation();
		}
        
        /// <summary>
        /// Checks run in order and the first match wins, so archived file and mail types are named
        /// before plain email and file types. An id that matches none gives an empty string, which
        /// getBrowseClientsContents uses to drop the row.
        /// </summary>
        private string whichAppType(int appTypeId)
        {
            var szType = string.Empty;
            if(Utilities.isArchivedFileType(appTypeId))
            {
                szType = "ArchiveFile";
            }
            else if(Utilities.isArchivedMailType(appTypeId))
            {
                szType = "ArchiveEmail";
            }
            else if(Utilities.isEmailTypeIDA(appTypeId))
            {
                szType = "EMail";
            }
            else if(Utilities.isFileSystemTypeIDA(appTypeId))
            {
                szType = "File";
            }
            return szType;
        }

        /// <summary>
        /// Groups one app type's rows by client id, name and host name, so a client with several
        /// rows becomes one CVBrowseClient, sorted by name. With ignoreContentList the content
        /// lists are empty and getContents is skipped, so the email counters stay zero.
        /// </summary>
        private List<DM2ContentIndexingDataContract.CVBrowseClient> GetClientList(IGrouping<string, DataRow> appTypeGroup, bool ignoreContentList, DM2ContentIndexingDataContract.BrowseProcessingInfo processingInfo)
        {
            var clientObjList = new List<DM2ContentIndexingDataContract.CVBrowseClient>();
            if (appTypeGroup != null)
            {
                clientObjList = appTypeGroup.Cast<DataRow>()
                                            .GroupBy(row =>
                                                     new
                                                         {
                                                             clientId = row.Field<int?>(BrowseClientColumns.clientId.ToString()).GetValueOrDefault(),                                                            
                                                             clientName = row.Field<String>(BrowseClientColumns.clientName.ToString()),
                                                             clientHostName = row.Field<String>(BrowseClientColumns.clientHostName.ToString())
                                                         })
                                            .Select(clientGroup => new DM2ContentIndexingDataContract.CVBrowseClient
                                                                       {
                                                                           clientId = clientGroup.Key.clientId,
                                                                           name = clientGroup.Key.clientName,
                                                                           clientHostName = clientGroup.Key.clientHostName,
                                                                           contentList = ignoreContentList
                                                                                             ? new List
                                                                                                   <DM2ContentIndexingDataContract.
                                                                                                   Contents>()
                                                                                             : getContents(
                                                                                                 clientGroup,
                                                                                                 appTypeGroup.Key,
                                                                                                 processingInfo)
                                                                       })
                                            .OrderBy(item => item.name)
                                            .ToList();

                // The File and ArchiveFile counts are assigned, not added; the caller groups by
                // app type name, so each name reaches this point once.
                if (appTypeGroup.Key.Equals("File"))
                {
                    processingInfo.fileClientsCount = clientObjList.Count;
                }
                else if (appTypeGroup.Key.Equals("ArchiveFile"))
                {
                    processingInfo.archiveFileClientsCount = clientObjList.Count;
                }
            }
            return clientObjList;
        }

        /// <summary>
        /// Builds the Contents entries for one client's rows, sorted by display name. File and
        /// ArchiveFile use only the first row, giving one entry per client. Email types keep every
        /// row and add their count to processingInfo, so those counters total across all clients.
        /// </summary>
        private List<DM2ContentIndexingDataContract.Contents> getContents(IEnumerable<DataRow> clientGroup, string appTypeName, DM2ContentIndexingDataContract.BrowseProcessingInfo processingInfo)
        {
            var contents = new List<DM2ContentIndexingDataContract.Contents>();

            if (clientGroup != null)
            {                
                if (appTypeName.Equals("File") || appTypeName.Equals("ArchiveFile"))
                {
                    if (clientGroup.Count() > 0)
                    {
                        clientGroup = clientGroup.Take(1);
                    }
                }
                // Ids missing in a row read as 0, though the caller's filter has already dropped
                // such rows.
                contents = clientGroup.Cast<DataRow>()                                      
                                      .Select(row => new { row, appTypeId = row.Field<int?>(BrowseClientColumns.appTypeId.ToString()).GetValueOrDefault() })
                                      .Select(row => new { row, szContent = row.row.Field<String>(BrowseClientColumns.contents.ToString())})
                                      .Select(a => new DM2ContentIndexingDataContract.Contents
                                                       {
                                                           clientId = a.row.row.Field<int?>(BrowseClientColumns.clientId.ToString()).GetValueOrDefault(),
                                                           appTypeId = a.row.appTypeId,
                                                           instanceId = a.row.row.Field<int?>(BrowseClientColumns.instanceId.ToString()).GetValueOrDefault(),
                                                           backupSetId = a.row.row.Field<int?>(BrowseClientColumns.backupsetId.ToString()).GetValueOrDefault(),
                                                           subclientId = a.row.row.Field<int?>(BrowseClientColumns.subClientId.ToString()).GetValueOrDefault(),
                                                           name = GetContentName(a.szContent, a.row.appTypeId),
                                                           displayName = GetDisplayName(a.szContent, a.row.appTypeId),
                                                           mbGuid = a.row.row.Field<string>(BrowseClientColumns.MB_NFS_Guid.ToString())
                                                       })
                                      .OrderBy(item => item.displayName)
                                      .ToList();

                if (appTypeName.Equals("EMail"))
                {
                    processingInfo.emailContentsCount += contents.Count;
                }
                else if (appTypeName.Equals("ArchiveEmail"))
                {
                    processingInfo.archiveEmailContentsCount += contents.Count;
                }
            }
            return contents;
        }

        /// <summary>
        /// From the content received, replaced with change
        /// \\mb replaced with \\MailBox to make api compatible with C# client side apis
        /// </summary>
        /// <param name="content">The content</param>
        /// <returns>changed content</returns>
        private string GetContentName(string content, int appTypeId)
        {
            // Null becomes empty; blank content, a non-email type or a missing prefix gives the
            // content back unchanged.
            var originalContent = content ?? string.Empty;            
            if(!string.IsNullOrEmpty(content) && content.Trim().Length > 0 && DM2WebLib.Utilities.isEmailTypeIDA(appTypeId))
            {
                if (DM2WebLib.Utilities.isLotusNotesTypeIDA(appTypeId))
                {
                    // The separator is taken from the first character, so /mail and \mail both
                    // match and the new prefix keeps the same separator.
                    var separator =  content[0]==@"/"[0] ? @"/": @"\";
					string oldMailPath = separator + @"mail";
                    string newMailPath =separator + @"MailBox";
                    // Example: /mail/alias.nsf becomes /MailBox/alias.nsf. StartsWith ignores
                    // case, but IndexOf below is case-sensitive, so a prefix that differs only in
                    // case may not be found and the content stays unchanged.
                    if (content.StartsWith(oldMailPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Restore X12 & X15, it should be done before any string manipulation. Otherwise, X12 can be split into something else.
                        content = content.Replace(CVX012_DELIMITER, CVX12_DELIMITER);
                        content = content.Replace(CVX015_DELIMITER, CVX15_DELIMITER);
                        var stIndex = content.IndexOf(oldMailPath);                        
                        if (stIndex > -1)
                        {
                            // Only the text after the first occurrence of the old prefix is kept
                            // behind the new one.
                            originalContent = newMailPath + content.Substring(stIndex + oldMailPath.Length);
                        }
                    }
                }
                else
                {
                    // Example for other email types: \MB\alias becomes \MailBox\alias, with CV0X12
                    // turned into CVX12 first, while CV0X15 is left as it is.
                    var oldPath = @"\MB";
                    var newPath = @"\MailBox";
                    if (content.StartsWith(oldPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Restore X12, it should be done before any string manipulation.
                            content = content.Replace(CVX012_DELIMITER, CVX12_DELIMITER);
                            var stIndex = content.IndexOf(oldPath);
                            if (stIndex > -1)
                            {
                                originalContent = newPath + content.Substring(stIndex + oldPath.Length);
                            }
                    }
                }
            }
            return originalContent;
        }

        /// <summary>
        /// Builds the short label shown for email contents; other types and blank content give the
        /// content back, or an empty string for null.
        /// </summary>
        private string GetDisplayName(string content, int appTypeId)
        {
            var originalContent = content ?? string.Empty;
            if (!string.IsNullOrEmpty(content) && content.Trim().Length > 0 && DM2WebLib.Utilities.isEmailTypeIDA(appTypeId))
            {
                string[] parts = null;
                var bIsLotusNotes = DM2WebLib.Utilities.isLotusNotesTypeIDA(appTypeId);
                var mbToken = bIsLotusNotes ? "LnMailBox" :
                                  (DM2WebLib.Utilities.isArchiveExMailType(appTypeId) ? "Archive MailBox" : "MailBox");
                // Splits on CV0X12 and drops empty parts. Example: \MB\aliasCV0X12xCV0X12y gives
                // MailBox-alias, or Archive MailBox-alias for archive types. isLotusNotesTypeIDA
                // types use the third part, as LnMailBox-y, and keep the raw content when there
                // are fewer than three parts.
                parts = content.Split(new string[] { CVX012_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                if ((parts != null) && (parts.Count() > 0))
                {
                    if (!bIsLotusNotes)
                    {
                        // The format puts the token before the name.
                        originalContent = string.Format("{1}-{0}",parts[0].Replace("\\MB\\", string.Empty), mbToken);
                    }
                    else if (bIsLotusNotes && parts.Count() > 2)
                    {
                        originalContent = string.Format("{1}-{0}", parts[2], mbToken);
                    }
                }
            }
            return originalContent;
        }

        /// <summary>
        /// Builds the full name used in nameChangeList, splitting on CVX12, the form GetContentName
        /// produces. With fewer than three parts, or a non-email type, the content comes back
        /// unchanged.
        /// </summary>
        private string GetFullDisplayName(string content, int appTypeId)
        {            
            var originalContent = content ?? string.Empty;
            if (!string.IsNullOrEmpty(content) && content.Trim().Length > 0 && DM2WebLib.Utilities.isEmailTypeIDA(appTypeId))
            {
                string[] parts = null;
                var bIsLotusNotes = DM2WebLib.Utilities.isLotusNotesTypeIDA(appTypeId);
                parts = content.Split(new string[] { CVX12_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                if ((parts != null) && (parts.Count() > 2))
                {
                    // Example: \MailBox\aliasCVX12bCVX12c becomes aliasCV0X12bCV0X12c. For
                    // isLotusNotesTypeIDA types, aCVX12bCVX12c becomes c, then CV0X12, then a with
                    // MailBox replaced by mail; the second part is dropped.
                    originalContent = bIsLotusNotes ? string.Format("{0}CV0X12{1}", parts[2], parts[0].Replace("MailBox", "mail")) : string.Format("{0}CV0X12{1}CV0X12{2}", parts[0].Replace(@"\MailBox\", string.Empty), parts[1], parts[2]);
                }
            }
            return originalContent;
        }

        
        /// <summary>
        /// Sent as both the login and the impersonation timeout by GetUserCredentialForBrowse.
        /// </summary>
        private const int TIMEOUT = 86400000;
        /// <summary>
        /// Created by initializeBrowseConnector and used by sendRequest for every message.
        /// </summary>
        protected BrowseServiceClient browseServClient;
        
		/// <summary>
		/// The constructor's builder sets one of these two, matching the request's find flag; the
		/// other stays null.
		/// </summary>
		protected WebServiceBrowseReq browseReq;
		protected WebServiceFindReq findReq;
        /// <summary>
        /// Returned by doWebService. sendRequest, login and the validators add errors to it, and
        /// browseData or findData overwrite its fields with the service's reply.
        /// </summary>
        protected DM2ContentIndexingDataContract.WebServiceResp serviceResp;        
        /// <summary>
        /// Static, so it is shared by all instances and, once loaded, is not read again.
        /// </summary>
        protected static DM2ContentIndexingDataContract.UserInfo masterUserInfo;
        private int serviceType;
        private bool isFindReq;
		/// <summary>
		/// Starts as EndUser; createHeader and getBrowseClientsContents overwrite it.
		/// </summary>
		protected DM2ContentIndexingDataContract.SiteMode mode = DM2ContentIndexingDataContract.SiteMode.EndUser;
		/// <summary>
		/// Stays -1 unless the header gives a positive number; it is sent in the login request.
		/// </summary>
		protected int commcellNo = -1;
        private bool doCheckDuplicate;
        /// <summary>
        /// Email rows kept by hasClientAccess for checkMBRenameExists; null until hasClientAccess
        /// runs with duplicate checking on and a guid given.
        /// </summary>
        private List<DataRow> renamedMailBoxList;
        /// <summary>
        /// A non-empty guid together with doCheckDuplicate makes hasClientAccess match rows by
        /// guid.
        /// </summary>
        private string mbGuid = string.Empty;
        /// <summary>
        /// Computed per instance from the global logger; true only at level 5, and it gates the
        /// large XML dumps.
        /// </summary>
        public bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() == 5;


        /// <summary>
        /// Member names are used through ToString as DataTable column names, so renaming one breaks
        /// those lookups; the numeric values play no part in them.
        /// </summary>
        public enum BrowseClientColumns
        {
            clientId = 0,
           clientName,
           clientHostName,
           appTypeId,
           instanceId,
           backupsetId,
           subClientId,
           contents,
           created,
           modified,
           MB_NFS_Guid
        }		
	}
}
