/*
 * Builds a preview request from a search filter's field/value entries, fills in security ids from
 * the database and picks the recall app type used to fetch the item. getPreviewRequest reads every
 * entry into a raw property map and copies recognised fields into typed fields. It then calls
 * normalizePreviewInputsForRecall, which may look up the cloud id from the archive file id, then
 * runs HasSufficientValuesForSecurity to load backup set, client, app type and commcell ids from
 * the subclient row, and finally calls setRecallType. Changing SubClientId later reruns that whole
 * normalization, database lookups included. The file also defines plain retrieve request and
 * response holders and an exception that carries an error code.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.dataService;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using System.Data;
using CIServer = DM2ContentIndexingMsg.CIServer;
using CVSearchFilter = DM2ContentIndexingMsg.CVSearchFilter;
using FieldValue = DM2ContentIndexingMsg.FieldValue;
using PreviewFields = DM2ContentIndexingMsg.PreviewFields;

/// <summary> 
/// This class holds preview request information 
/// NOTE: DONT ADD USER INTERFACE SPECIFIC IMPLEMENTATION TO THIS CLASS!!
/// </summary>

namespace com.pelvevel.biz.search
{
	public class PreviewRequest
	{
		/// <summary>
		/// In a multi-name declaration the initializer binds only to its own name, so path,
		/// subClientGuid, mimeType, reviewSetID, resultItemID and legalHoldID start empty, while
		/// docId, attachmentId, parentId and htmlString start null.
		/// </summary>
		private string docId, attachmentId, parentId, path = string.Empty, subClientGuid = string.Empty, mimeType = string.Empty, htmlString, reviewSetID = string.Empty, resultItemID = string.Empty, legalHoldID = string.Empty;
		/// <summary>
		/// recallAppType is written only by setRecallType and stays 0 until an app type matches one
		/// of its branches.
		/// </summary>
		private int cloudId, userId, instanceId, recallAppType, previewResponseType, shareId;
		/// <summary>
		/// Security ids first come from the filter entries and are then overwritten by the database
		/// row when the subclient lookup succeeds.
		/// </summary>
		private PreviewSecurityFields previewSecFields;
		private long itemSize = 0;
		private long aFileOffset;
		private int aFileId;
        private bool isRedactionEnabled = false;
        public string KeysToReact;
        /// <summary>
        /// Both redaction lists hold the whole value list of their filter entry, not just the first
        /// value.
        /// </summary>
        private List<string> entityKeys;
        private List<string> customRedactKeys;
		public int DatasourceId;

		public bool IsExtentBackupItem { get; set; } 

		public long ItemSize
        {
            get { return itemSize; }
            set { itemSize = value; }
        }
        public bool IsRedactionEnabled
        {
            get { return isRedactionEnabled; }
            set { isRedactionEnabled = value; }
        }
        public List<String> EntityKeys 
        { 
            get { return entityKeys; } 
            set { this.entityKeys= value;}
        }
        public List<String> CustomRedactKeys 
        {
            get { return customRedactKeys; }
            set { this.customRedactKeys = value; }
        }

        public List<DM2ContentIndexingMsg.CEOpTypeAttrMap> requestParamMap;
        /// <summary>
        /// foundReplaceImageParam records whether a replace-image setting was supplied at all, kept
        /// apart from imageToBeReplaced, which holds its parsed value.
        /// </summary>
        private bool foundReplaceImageParam = false, imageToBeReplaced = false, useBrowserBasedPreview = false;
        /// <summary>
        /// Null means no explicit choice was made, so OnDemandProcessAttachments falls back to the
        /// response type.
        /// </summary>
        private bool? ProcessAttachments = null;
        /// <summary>
        /// Raw filter values keyed by field name; the dictionary uses the default comparer, so keys
        /// are case-sensitive even though getPreviewRequest matches fields case-insensitively.
        /// </summary>
        private Dictionary<string, object> customProperties;
		private bool enableHighlighting = true;
        public bool EnableHighlighting 
        {
            get { return enableHighlighting; }
            set { enableHighlighting = value; }
        }

		public string Keyword { get; set; }
		public string ReviewSetID
        {
            get { return this.reviewSetID; }
        }
		public string LegalHoldID
		{
			get { return this.legalHoldID; }
		}
		public string ResultItemID
        {
            get { return this.resultItemID; }
        }

		

		/// <summary>
		/// This method evaluates how the images should be handled during preview retrieval in ViewSourceWrapper
		/// </summary>
		/// <returns></returns>
		public PreviewContentMode evaluateContentImagesMode()
		{

			// Branch order sets priority: redaction overrides everything, then recall app type 33
			// (what setRecallType gives file-system types) yields Ignore, then an XML response
			// type yields XML, and anything else, including the default 0, yields HTML. Example:
			// redaction off, recallAppType 56 and previewResponseType 1 give XML.
			PreviewContentMode cm = PreviewContentMode.Ignore;
			// If no response type is explicitly specified, then default response should be in HTML
            if (isRedactionEnabled)
                cm = PreviewContentMode.REDACTION;
            else if (this.RecallAppType == 33)
                cm = PreviewContentMode.Ignore;
			else if (PreviewResponseType == (int)PreviewResponse.XML)
				cm = PreviewContentMode.XML;
			else
				cm = PreviewContentMode.HTML;
			return cm;
		}

        public bool IsCompressPreviewSupported 
        {
            get
            {
                // Needs both the configuration flag and on-demand attachment processing, so with
                // no explicit ProcessAttachments value it can be true only for XML responses.
                return dmConf.isGenerateCommonPreviewEnabled() && OnDemandProcessAttachments;
            }
        }
		public CEOperationType ExtractionMode { get; set; }

		public string OutputDir { get; set; }

		public int PreviewResponseType
		{
			get { return previewResponseType; }
			set { previewResponseType = value; }
		}

		public int RecallAppType
		{
			get
			{
				return recallAppType;
			}
		}

		public int AppTypeId
		{
			get { return this.previewSecFields.AppTypeId; }
		}

		public int ClientId
		{
			get { return this.previewSecFields.ClientId; }
		}

		public int SubClientId
		{
			get { return this.previewSecFields.SubClientId; }
			// The old value is captured so that normalization, which queries the database and may
			// rewrite cloudId and the recall type, runs only when the id actually changes;
			// assigning the same id does nothing.
			set {
				int oldSubClientId = this.previewSecFields.SubClientId;
				this.previewSecFields.SubClientId = value;
				if (oldSubClientId != this.previewSecFields.SubClientId)
					normalizePreviewInputsForRecall(this);
			}
		}

		public int CommCellId
		{
			get { return this.previewSecFields.CommCellId; }
		}

		public int BackupSetId
		{
			get { return this.previewSecFields.BackupSetId; }
		}

		public int ArchiveFileId
		{
			get { return aFileId; }
			set { aFileId = value; }
		}

		public long ArchiveFileOffSet
		{
			get { return aFileOffset; }
			set { aFileOffset = value; }
		}

		public string itemPath
		{
			get { return path; }
			set { path = value; }
		}

		public string SubClientGuid
		{
			get { return subClientGuid; }
		}

		public int InstanceId
		{
			get { return instanceId; }
		}

		public int UserId
		{
			get { return userId; }
			set { userId = value; }
		}

		public int ShareId
		{
			get { return shareId; }
			set { shareId = value; }
		}

		public int siteMode { get; set; }
		public string userName { get; set; }
		public string userGuid { get; set; }
		public string securityQuery { get; set; }
		public int dataType { get; set; }
		public bool isThumbNailReq { get; set; }
		public bool isFullImageReq { get; set; }
		public int commcellNumber { get; set; }


		public bool SecuredPreview { get; set; }

		public bool SecuredStrictly { get; set; }

		public string RestoredItemPath { get; set; }
		public bool HasReplaceImageParam
        {
			get { return foundReplaceImageParam; }
		}

		public bool IsImageToBeReplaced
        {
			get { return imageToBeReplaced; }
			// Any assignment, even false, marks the parameter as found, so HasReplaceImageParam
			// then reports true.
			set { 
				foundReplaceImageParam = true;
				imageToBeReplaced = value; 
			}
		}

		/// <summary>
		/// Indicates whether we should use browser based PDF rendering, defaults to false
		/// </summary>
		public bool IsBrowserBasedPreview
        {
			get { return useBrowserBasedPreview; }
			set { useBrowserBasedPreview = value; }
		}

		public bool OnDemandProcessAttachments
        {
            get
            {
				// An explicit value wins; otherwise the result is true only when
				// previewResponseType equals XML. Both sides are turned into strings, which gives
				// the same result as comparing the integers: response type 1 gives true and 0
				// gives false.
				bool onDemandProcessValue = false;
				if (ProcessAttachments.HasValue)
					onDemandProcessValue = ProcessAttachments.Value;
				else
					onDemandProcessValue = (this.previewResponseType.ToString() == ((int)PreviewRequest.PreviewResponse.XML).ToString());

				return onDemandProcessValue;
			}
            set { ProcessAttachments = value; }
		}

		/// <summary>
		/// flag to indicate whether original attachment to be returned or converted html 
        /// used in getContent request
		/// </summary>
		public bool ReturnOriginalAttachment { get; set; }

		/// <summary>
		/// flag to indicate whether the request is for CI preview only - and shouldn't get preview from the REC
		/// </summary>
		public bool CIPreviewOnly { get; set; }

		public string ContentId { get; set; }
		public string CVTurboGUID { get; set; }

		public bool IsJournal { get; set; }
		
		/// <summary>
		/// The map and the security holder are created here so the indexer and the security getters
		/// can be used at once; previews are secured by default and extraction defaults to full
		/// preview.
		/// </summary>
		public PreviewRequest()
		{
			customProperties = new Dictionary<string, object>();
			previewSecFields = new PreviewSecurityFields();
			SecuredPreview = true;
			ExtractionMode = CEOperationType.getCEOperationTypeFullPreview;

		}

		public bool hasParamInMap(string key)
		{
			return customProperties.ContainsKey(key);
		}

		/// <summary>
		/// Returns 0 when the key is absent, the value is null or the text does not parse as an
		/// int, so a stored "0" cannot be told apart from a missing value.
		/// </summary>
		public int getIntProperty(string propName)
		{
			if (hasParamInMap(propName))
			{
				object val = this[propName];
				if (val != null)
				{
					int result = 0;
					if (int.TryParse(val.ToString(), out result))
						return result;
				}
			}

			return 0;
		}

		/// <summary>
		/// Same rules as getIntProperty, with a 64-bit parse.
		/// </summary>
		public long getLongProperty(string propName)
		{
			if (hasParamInMap(propName))
			{
				object val = this[propName];
				if (val != null)
				{
					long result = 0;
					if (long.TryParse(val.ToString(), out result))
						return result;
				}
			}

			return 0;
		}

		/// <summary>
		/// bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
		/// whitespace allowed, so values such as "1" or "yes" give false.
		/// </summary>
		public bool getBooleanProperty(string propName)
		{
			if (hasParamInMap(propName))
			{
				object val = this[propName];
				bool result = false;
				if (val != null && bool.TryParse(val.ToString(), out result))
					return result;
			}

			return false;
		}

		/// <summary>
		/// Absent keys and null values both come back as an empty string.
		/// </summary>
		public string getStringProperty(string propName)
		{
			if (hasParamInMap(propName))
			{
				object val = this[propName];
				if (val != null)
					return val.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// The getter returns an empty string for a null key and otherwise the stored value. When
		/// that value is missing or null, it falls back to a default from CUSTOM_PREVIEW_FIELDS,
		/// but only if the key exactly matches a PreviewFields name, with letter case counting. If
		/// neither applies it returns null. The setter overwrites any earlier value, and a null key
		/// makes the dictionary throw.
		/// </summary>
		public object this[string key]
		{
			get
			{
				object retVal = string.Empty;
				if (key != null)
				{
					retVal = customProperties.ContainsKey(key) ? customProperties[key] : null;
					if (retVal == null && Enum.IsDefined(typeof(DM2ContentIndexingMsg.PreviewFields), key) && ConstantStrings.CUSTOM_PREVIEW_FIELDS.ContainsKey(key))
						retVal = ConstantStrings.CUSTOM_PREVIEW_FIELDS[key];
				}

				return retVal;
			}
			set
			{
				customProperties[key] = value;
			}
		}

		/// <summary>
		/// Document Id passed by client
		/// </summary>
		public string documentId
		{
			get { return docId; }
			set { docId = value; }
		}

		/// <summary>
		/// CloudId for document retrieval
		/// </summary>
		public int CloudId
		{
			get { return cloudId; }
			set { cloudId = value; }
		}

		/// <summary>
		/// Document Id of attachment, if any
		/// </summary>
		public string attachment
		{
			get { return attachmentId; }
			set { attachmentId = value; }
		}

		/// <summary>
		/// Returns the file name/id of attachment 
		/// </summary>
		public string attachmentFileName
		{
			get
			{
				// Empty when there is no attachment id; otherwise the id with a suffix chosen by
				// ReturnOriginalAttachment, for example "a1" becomes "a1_orig.bin" or "a1.html".
				string attFileName = string.Empty;
				if (!string.IsNullOrEmpty(attachmentId))
				{
					attFileName = (ReturnOriginalAttachment) ? attachmentId + "_orig.bin" : attachmentId + ".html";
				}
				return attFileName;
			}
		}

		/// <summary>
		/// Document Id of parent doc used by recall if previous method fails.
		/// </summary>
		public string parentID
		{
			get { return parentId; }
			set { parentId = value; }
		}

		/// <summary>
		/// Html string, if any, to be converted to native content
		/// </summary>
		public string URL
		{
			get { return htmlString; }
			set { htmlString = value; }
		}

		/// <summary>
		/// mime-type when URL/html string provided
		/// </summary>
		public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }

		/// <summary>
		/// Checks if all the input parameters related to security are present
		/// </summary>
		/// <returns>bool</returns>
		public bool HasSufficientValuesForSecurity()
		{
			// Resolves security ids from the subclient row and returns true only when a row is
			// found. The column casts unbox directly, so each of those columns must hold an int
			// value or the cast throws.
			EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
			// At least a nonzero subclient id or a non-empty guid is needed; with neither, the
			// database is not queried and false is returned.
			if (this.previewSecFields.SubClientId != 0 || !string.IsNullOrEmpty(this.SubClientGuid))
			{
				// The lookup uses the id, the guid and the current cloudId, so normalization
				// resolves cloudId from the archive file before calling this.
				DataRow retrieved = (new dmClient()).GetPreviewSecFieldsForSubClient(this.previewSecFields.SubClientId, this.subClientGuid, this.cloudId);

				if (retrieved != null)
				{
					this.previewSecFields.BackupSetId = (int)retrieved[dmClient.Columns.BackupSetId.ToString()];
					this.previewSecFields.AppTypeId = (int)retrieved[dmClient.Columns.AppTypeId.ToString()];
					this.previewSecFields.ClientId = (int)retrieved[dmClient.Columns.ClientId.ToString()];
					this.previewSecFields.CommCellId = (int)retrieved[dmClient.Columns.CommCellId.ToString()];
					// The guid is replaced by the database value even when it came from the
					// request.
					this.subClientGuid = Convert.ToString(retrieved[dmClient.Columns.subclientGUID.ToString()]);
					this.commcellNumber = Convert.ToInt32(retrieved[dmClient.Columns.CommCell_Number.ToString()]);
					this.dataType = Convert.ToInt32(retrieved[dmClient.Columns_CloudSubClients.DataType.ToString()]); // dataType == 5 means JournalExchange
					this.instanceId = (int)retrieved[dmClient.Columns.Instance_Id.ToString()];

					List<CIServer> cisVerList = CIServerImpl.getCIServersByCloudId(this.cloudId);
					SearchProviderSubType type = default(SearchProviderSubType);
					// The cloud check runs first and fills type by reference; when the cloud is an
					// Exchange index server cloud or has no content indexing servers, the
					// subclient's cloud id from the row replaces the one supplied.
					if (dmFastServer.IsExchangeIndexServerCloud(this.cloudId, ref type) || cisVerList == null || cisVerList.Count == 0)
                    {
						int newcloudId = Convert.ToInt32(retrieved[dmClient.Columns_CloudSubClients.CloudId.ToString()]);
						logger.DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 5, "Input cloud id [{0}] passed by client is either invalid or it is exchange cloud and hence cannot be used for preview. Instead using the cloudId [{1}] returned from DB for given subclient", cloudId, newcloudId);
						this.cloudId = newcloudId;
					}
					logger.DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 5,
						"Values evaluated from server: appTypeId=[{0}], commcellID=[{1}], clientid=[{2}], backupsetid=[{3}], subclientid=[{4}], subclientGuid=[{5}], commcellNumber=[{6}] cloudId[{7}] ",
						this.previewSecFields.AppTypeId, this.previewSecFields.CommCellId, this.previewSecFields.ClientId, this.previewSecFields.BackupSetId, this.previewSecFields.SubClientId, this.subClientGuid, this.commcellNumber, this.cloudId);
					return true;
				}
				else
					logger.DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 10, "Could not retrieve security related fields of preview from db for input subclientId:[{0}]", this.previewSecFields.SubClientId);
			}
			else
				logger.DebugLvl("SecurePreviewFields::HasSufficientValuesForSecurity", 10, "Insufficient fields to retrieve security related fields of preview.  subclientid=[{0} subclientGUID=[{1}]]", this.previewSecFields.SubClientId, this.subClientGuid);

			return false;
		}

		/// <summary>
		/// Creates a request object from the <paramref name="searchFilter">search filter</paramref> passed
		/// </summary>
		/// <param name="searchFilter">search filter passed </param>
		public static PreviewRequest getPreviewRequest(CVSearchFilter searchFilter)
		{
			// A null or empty filter still yields a request with constructor defaults, and
			// normalization still runs on it.
			EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
			PreviewRequest previewReq = new PreviewRequest();
			string field = string.Empty;
			string val = string.Empty;

			if (searchFilter != null && searchFilter.filters != null && searchFilter.filters.Count > 0)
			{
				int shareId = 0;
				string shareFolderPath = "";
				logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 4, "Building preview request object by processing [{0}] parameter(s)", searchFilter.filters.Count);
				previewReq = new PreviewRequest();

				if (searchFilter.shareFolder != null)
				{
					// A share folder id above 0 causes the folder's path to be fetched, and that
					// path is later put in front of the item path.
					shareId = searchFilter.shareFolder.syncWebFolderId;
					previewReq.shareId = shareId;
				}

				if (shareId > 0)
				{
					int offset = 0, mode = 0;
					string syncWebFolderName = string.Empty;
					dmWebServer server = new dmWebServer();
					logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 4, "Getting sharefolder infomation for shareId [{0}]", shareId);
					server.GetShareFolderInfo(shareId, ref shareFolderPath, ref offset, ref mode, ref syncWebFolderName);
				}

				// Null entries and entries with a null field name are skipped. Only the first
				// value is used, and it is stored under the raw field name before any typed
				// handling, so a repeated field overwrites the earlier one. Fields matching no
				// branch stay only in the property map.
				foreach (FieldValue eachInput in searchFilter.filters)
				{
					if (eachInput == null || eachInput.field == null) continue;
					val = PreviewRequest.GetValueFromFieldValue(eachInput);
					field = (string.IsNullOrEmpty(eachInput.field)) ? string.Empty : eachInput.field;

					previewReq[field] = val;

					int parsedIntValue = 0;
					// int.TryParse writes 0 on failure, so an unparseable security id becomes 0
					// rather than keeping an earlier value.
					if (field.Equals(PreviewFields.commcell.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out parsedIntValue);
						previewReq.previewSecFields.CommCellId = parsedIntValue;
					}
					else if (field.Equals(PreviewFields.client.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out parsedIntValue);
						previewReq.previewSecFields.ClientId = parsedIntValue;
					}
					else if (field.Equals(PreviewFields.appType.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out parsedIntValue);
						previewReq.previewSecFields.AppTypeId = parsedIntValue;
					}
					else if (field.Equals(PreviewFields.backupset.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out parsedIntValue);
						previewReq.previewSecFields.BackupSetId = parsedIntValue;
					}
					else if (field.Equals(PreviewFields.subclient.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out parsedIntValue);
						// Writing to previewSecFields directly bypasses the SubClientId setter, so
						// normalization runs once after the loop instead of on each entry.
						previewReq.previewSecFields.SubClientId = parsedIntValue;
					}
					else if (field.Equals(PreviewFields.subclientGuid.ToString(), StringComparison.CurrentCultureIgnoreCase))
						previewReq.subClientGuid = val;

					else if (field.Equals(PreviewFields.instanceId.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out previewReq.instanceId);
					}
					else if (eachInput.field.Equals(PreviewFields.archFileOffset.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
						long.TryParse(val, out previewReq.aFileOffset);
                    }
					else if (eachInput.field.Equals(PreviewFields.archFileID.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int.TryParse(val, out previewReq.aFileId);
					}
					else if (eachInput.field.Equals(PreviewFields.path.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						// The share folder path is joined with no separator added, so "/share/"
						// and "doc.txt" give "/share/doc.txt"; whichever of path and encodedPath
						// comes last decides the final path.
						previewReq.path = (val != null ? val.Trim() : string.Empty); //handle for null string eventhough impossible
						if (shareId > 0 && !string.IsNullOrEmpty(shareFolderPath))
						{
							logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 3, "Appending folder path [{0}] to request", shareFolderPath);
							previewReq.path = shareFolderPath + previewReq.path;
						}
					}
					else if (eachInput.field.Equals(PreviewFields.encodedPath.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						// A null result from decoding is stored as an empty string.
						previewReq.path = dmConf.decodePass(val) ?? string.Empty;
					}
					else if (eachInput.field.Equals(PreviewFields.mimetype.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq.mimeType = val ?? string.Empty;
					}
					else if (field.Equals(PreviewFields.documentId.ToString(), StringComparison.CurrentCultureIgnoreCase) || field.Equals(PreviewFields.ceTurboGUID.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						// Both documentId and ceTurboGUID set documentId, so the later entry wins;
						// each one also records its value in ContentId or CVTurboGUID.
						previewReq.documentId = val;
						if (field.Equals(PreviewFields.documentId.ToString(), StringComparison.CurrentCultureIgnoreCase))
						{
							previewReq.ContentId = val;
						}
						else if (field.Equals(PreviewFields.ceTurboGUID.ToString(), StringComparison.CurrentCultureIgnoreCase))
						{
							previewReq.CVTurboGUID = val;
						}
					}
					else if (field.Equals(PreviewFields.attachmentData.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq.attachment = val;
					}
					else if (field.Equals(PreviewFields.parentID.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq.parentID = val;
					}
					else if (field.Equals(PreviewFields.cloudId.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						// Unlike most int fields, cloudId changes only when parsing succeeds, so a
						// bad value keeps the earlier id.
						int parsedCloudId = 0;
						if (int.TryParse(val, out parsedCloudId))
						{
							previewReq.CloudId = parsedCloudId;
						}
					}
					else if (field.Equals("SEARCH_KEYWORD", StringComparison.CurrentCultureIgnoreCase))
					{
						// The keyword is also stored under the lowercase key "keyword", in
						// addition to the raw field name stored above.
						previewReq["keyword"] = val;
						previewReq.Keyword = val;
					}

					else if (field.Equals(PreviewFields.imgReplaceParam.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq[PreviewFields.imgReplaceParam.ToString()] = val;
						// The parameter counts as found when its value is not blank, and its truth
						// value is read back through getBooleanProperty.
						previewReq.foundReplaceImageParam = (String.IsNullOrWhiteSpace(val) == false);
						previewReq.imageToBeReplaced = previewReq.getBooleanProperty(PreviewFields.imgReplaceParam.ToString());
					}
					else if (field.Equals(PreviewFields.responseType.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq[PreviewFields.responseType.ToString()] = val;
						int intVal = 0;
						// An unparseable response type becomes 0, which is HTML.
						Int32.TryParse(val, out intVal);
						previewReq.previewResponseType = intVal;
					}
					else if (field.Equals(PreviewFields.previewType.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq[PreviewFields.previewType.ToString()] = val;
					}
                    else if (field.Equals(PreviewFields.siteMode.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        previewReq[PreviewFields.siteMode.ToString()] = val;
                        int intVal = 0;
                        Int32.TryParse(val, out intVal);
                        previewReq.siteMode = intVal;
                    }
					else if (field.Equals(PreviewFields.Datasource.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						int outVal = 0;
						if (int.TryParse(val, out outVal))
						{
							// DatasourceId is set only when parsing succeeds.
							previewReq.DatasourceId = outVal;
						}
					}
                    else if (field.Equals(PreviewFields.reviewSetID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        previewReq.reviewSetID = val;
                    }
					else if (field.Equals(PreviewFields.legalHoldID.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq.legalHoldID = val;
					}
                    else if (field.Equals(PreviewFields.resultItemID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        previewReq.resultItemID = val;
                    }
					else if (field.Equals(PreviewFields.itemSize.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						// A failed parse sets itemSize to 0.
						long.TryParse(val, out previewReq.itemSize);
					}
					else if (field.Equals("OriginalAttachment", StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq["OriginalAttachment"] = val;
						// The value is read back as a bool, so anything other than "true" in any
						// case gives false.
						previewReq.ReturnOriginalAttachment = previewReq.getBooleanProperty("OriginalAttachment");
					}
					else if (field.Equals("CIPreviewOnly", StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq["CIPreviewOnly"] = val;
						previewReq.CIPreviewOnly = previewReq.getBooleanProperty("CIPreviewOnly");
					}
					else if (field.Equals("ENABLE_REDACTION", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A failed parse leaves redaction off.
                        Boolean.TryParse(val,out previewReq.isRedactionEnabled);
                    }
                    else if (field.Equals("ENTITY_KEYS", StringComparison.CurrentCultureIgnoreCase))
					{
						// The whole value list is kept, or null when the entry has no values.
						previewReq.EntityKeys = eachInput?.fieldValues?.values;
					}
                    else if (field.Equals("CUSTOM_REDACT_VALUES", StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq.CustomRedactKeys = eachInput?.fieldValues?.values;
					}
					else if (field.Equals(PreviewFields.locale.ToString(), StringComparison.CurrentCultureIgnoreCase) || field.Equals(PreviewFields.lcid.ToString(), StringComparison.CurrentCultureIgnoreCase) || field.Equals(PreviewFields.timezoneOffset.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						previewReq[field] = val;
					}
					else if (field.Equals("PREVIEW_PDF_FORMAT", StringComparison.CurrentCultureIgnoreCase))
					{
						// A failed parse turns browser-based preview off.
						Boolean.TryParse(val, out previewReq.useBrowserBasedPreview);
					}

				}
			}
			// AppTypeId here is still the value from the filter, because the database lookup has
			// not run yet; documentId is replaced even when ContentId was never supplied.
			if (previewReq.AppTypeId == 137) //this is the special case for Exchange online - and to use content_id (fullpath) to render the preview - else the preview will throw Value either not specified or is out of range
			{
				previewReq.documentId = previewReq.ContentId;
			}
			// A missing document id is only logged; the request is still returned.
			if (String.IsNullOrWhiteSpace(previewReq.documentId))
			{
				logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 1, "At-least documentId or object GUID must be supplied.");
			}
			// A failed normalization is only logged, so callers get the request either way and
			// must check the fields themselves.
			if (!normalizePreviewInputsForRecall(previewReq))
			{
				logger.DebugLvl("ViewSourceWrapper::getPreviewRequest()", 1, "Normalization of request failed");
			}
			return previewReq;
		}

		/// <summary>
		/// Only the first value of the entry is used; with no values the result is an empty string.
		/// </summary>
		public static string GetValueFromFieldValue(FieldValue eachInput)
		{
			if (eachInput.fieldValues != null && eachInput.fieldValues.values != null && eachInput.fieldValues.values.Count > 0)
				return eachInput.fieldValues.values[0];

			return string.Empty;
		}

		public static bool normalizePreviewInputsForRecall(PreviewRequest previewInputs)
		{
			bool readyForRecall = false;
			// The cloud id is looked up from the archive file only when none was supplied and the
			// archive file id is positive.
			if (previewInputs.aFileId > 0 && previewInputs.cloudId <= 0) 
			{
				previewInputs.cloudId = dmSecurity.GetCloudIdForArchFile(previewInputs.aFileId);
			}

			if (previewInputs.HasSufficientValuesForSecurity()) //this method also initializes cloudId - hence the if condition has to be in the same order
			{
				readyForRecall  = true;
			}
			//Need to set this fresh even when readyForRecall is false because the subClientId that is passed to this function indirectly (through getPreviewRequest)
			//might not always be the correct value. In some cases regarding attachment preview it is definitely not the correct one
			//and if we don't set this correctly then it doesn't matter which app type we pass when making virtual mailbox call - it always fails because the mode / filter based on preview fields (app type)
			//is not correct. Hence need to move the call to normalize app type here even if readyForRecall is false. 
			setRecallType(previewInputs);
			return readyForRecall;
		}

		/// <summary>
		/// Evaluates the apptype and stores corresponding recall apptypeid
		/// </summary>
		private static void setRecallType(PreviewRequest previewInputs)
		{
			// The first matching branch wins: email types other than Lotus Notes get 56, cloud
			// types the cloud apps constant, SharePoint 78 and file system 33. With no match the
			// previous recallAppType stays, 0 at first. For example, a file-system app type gives
			// 33, which makes evaluateContentImagesMode return Ignore.
			if (Utilities.isEmailTypeIDA(previewInputs.previewSecFields.AppTypeId, previewInputs.dataType) && !Utilities.isLotusNotesTypeIDA(previewInputs.previewSecFields.AppTypeId))
				previewInputs.recallAppType = 56;
			else if (Utilities.isCloudTypeIDA(previewInputs.previewSecFields.AppTypeId))
				previewInputs.recallAppType = APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;

            else if (Utilities.isSharePointTypeIDA(previewInputs.previewSecFields.AppTypeId))
                previewInputs.recallAppType = 78;

			else if (Utilities.isFileSystemTypeIDA(previewInputs.previewSecFields.AppTypeId))
				previewInputs.recallAppType = 33;
		}

		/// <summary>
		/// HTML is 0 and XML is 1, so a response type that was never set counts as HTML.
		/// </summary>
		public enum PreviewResponse
		{
			HTML, //default
			XML
		}
	}

	/// <summary>
	/// Holds data which will be sent  to recall for restoring file to staging/cache
	///</summary>
	public class RetrieveReq
    {
		/// <summary>
		/// Plain data for a recall request; nothing here checks or fills these values.
		/// </summary>
		public long ArchiveFileID { get; set; }
		public long ArchiveFileOffset { get; set; }
		public int AppType { get; set; }
		public int SubclientId { get; set; }
		public int CommcellNumber { get; set; }
		public string UserGuid { get; set; }
		public string DestinationPath { get; set; }
		public string FileName { get; set; }
	}

	/// <summary>
	/// Holds the path where retrieved content can be found.
	/// </summary>
	public class RetrieveResp
	{
		public string DownloadPath { get; set; }
	}


	public class ContentIndexingException : System.Exception
	{
		/// <summary>
		/// errorCode stays 0 when a constructor without a code is used.
		/// </summary>
		public int errorCode = 0;
		public ContentIndexingException()
			: base()
		{
		}
		public ContentIndexingException(string message)
			: base(message)
		{
		}
		public ContentIndexingException(string message, int code)
			: base(message)
		{
			errorCode = code;
		}
		public ContentIndexingException(string message, System.Exception inner, int code)
			: base(message, inner)
		{
			errorCode = code;
		}
	}
}
