/*
 * Holds browse implementations for file and mail agents built on BrowseImpl. FileBrowseImpl and
 * its subclasses turn an empty source path into a backslash and pass both validation modes, while
 * MailBrowseImpl leaves the path alone. The Exchange and Lotus Notes classes resolve a mailbox
 * index path. They build a request from the impersonated user's cached UserInfo, ask dmSecurity
 * for the content indexing path, swap its delimiters and replace the leading mailbox token with
 * the MailBox prefix. Lotus Notes also caches the result per user token. Failures add entries to
 * serviceResp.errList instead of throwing.
 */
using System;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using com.pelvevel.biz.browse;
using com.pelvevel.biz.common;
using com.pelvevel.biz.common.ic;
using UserInfo = DM2ContentIndexingMsg.UserInfo;

namespace com.pelvevel.biz.browse
{
	public class ExchBrowseImpl : MailBrowseImpl
	{
		public ExchBrowseImpl() : base()
		{
		}
		public ExchBrowseImpl(WebServiceReq _browseReq) : base(_browseReq)
		{
		}

		protected override void createBrowseServiceRequest(WebServiceReq _browseReq)
		{
			base.createBrowseServiceRequest(_browseReq);
		}

		/// <summary>
		/// Declared with new, so it hides the base method rather than overriding it, and calls made
		/// through a base-class reference do not reach it. On any failure path it returns whatever
		/// triplet held before, starting with the template set in MailBrowseImpl.
		/// </summary>
		public new string getBrowseIndexingPath()
		{
			const String funcName = "ExchBrowseImpl:getBrowseIndexingPath";
		
			try
			{
				GetBrowseIndexingPathReq objPathRequest = createBrowseIndexingPathReq(CIBrowseReqType.EXCHANGERESTRORATOMAILBOX);
				// The request is null when no UserInfo is cached. An empty nsfFileOrGUID means the
				// cached user had no GUID.
				if (objPathRequest != null && !string.IsNullOrEmpty(objPathRequest.nsfFileOrGUID))
				{
					GetBrowseIndexingPathResp objResponse = dmSecurity.instance().getBrowseIndexingPath(objPathRequest);
					if(objResponse != null && !string.IsNullOrEmpty(objResponse.contentIndexingPath))
					{
						triplet = objResponse.contentIndexingPath;
						triplet = triplet.Replace(CVX012_DELIMITER,CVX12_DELIMITER);

						String strTokenStart = @"\MB";
						String strTokenToReplace = tripleStart;
						// Both the check and IndexOf ignore case, so a lowercase "\mb" prefix
						// is replaced as well.
						if (triplet.StartsWith(strTokenStart, StringComparison.CurrentCultureIgnoreCase))
						{
							int nIndexOf = triplet.IndexOf(strTokenStart, StringComparison.CurrentCultureIgnoreCase);
							if(nIndexOf > -1)
								triplet = String.Concat(strTokenToReplace, triplet.Substring(nIndexOf + strTokenStart.Length));
						}
						GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Exchange Browse path is :[{0}]", triplet);
					}
					else
					{
						serviceResp.errList.Add(utils.AddError(9515, string.Format("Could not retrive info for the user [{0}] to perform Exchange restore to Mailbox operation", objPathRequest.nsfFileOrGUID), funcName));
					}
				}
				else
				{
					serviceResp.errList.Add(utils.AddError(9513, "request cant be created or guid is null", funcName));
				}			
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(funcName, ex);
			}

			return triplet;
		}


	}


	public class FileBrowseImpl : BrowseImpl
	{
		public FileBrowseImpl() : base()
		{
		}	
		public FileBrowseImpl(WebServiceReq _browseReq) : base(_browseReq)
		{
		}

		/// <summary>
		/// In both modes a null or empty srcPath becomes a single backslash, and a path that was
		/// supplied is kept as is.
		/// </summary>
		protected override void setComplianceSrcPath()
		{
			if (string.IsNullOrEmpty(browseReq.srcPath))
				browseReq.srcPath = "\\";
		}

		protected override void setEndUserSrcPath()
		{
			if (string.IsNullOrEmpty(browseReq.srcPath))
				browseReq.srcPath = "\\";
		}


		/// <summary>
		/// File browsing does no mode validation, so both checks always pass.
		/// </summary>
		protected override bool validateComplianceMode()
		{
			return true;
		}


		protected override bool validateEndUserMode()
		{
			return true;
		}	
	}


	public class FSBrowseImpl : FileBrowseImpl
	{
		public FSBrowseImpl() : base()
		{
		}
		public FSBrowseImpl(WebServiceReq _browseReq) : base(_browseReq)
		{
		}

		protected override void createBrowseServiceRequest(WebServiceReq _browseReq)
		{
			base.createBrowseServiceRequest(_browseReq);
		}
	}


	public class LNBrowseImpl : MailBrowseImpl
	{
		public LNBrowseImpl() : base()
		{
		}
		public LNBrowseImpl(WebServiceReq _browseReq) : base(_browseReq)
		{
		}


		public new string getBrowseIndexingPath()
		{
			const String funcName = "LNBrowseImpl:getBrowseIndexingPath";

			try
			{
				//// To Fetch from Local Cache
				triplet = (string)CacheImpl.Get("LN_BROWSE_PATH", browseReq.header.impersonateUserToken);

				// A path cached for this user token skips the service call. On a miss the cache
				// read has already set triplet to null or empty, so if the lookup below fails the
				// method returns that value, not the template.
				if (string.IsNullOrEmpty(triplet))
				{
					GetBrowseIndexingPathReq objPathRequest = createBrowseIndexingPathReq(CIBrowseReqType.LOTUSNOTESRESTORETOMAILBOX);
					if (objPathRequest != null && !string.IsNullOrEmpty(objPathRequest.nsfFileOrGUID))
					{
						GetBrowseIndexingPathResp objResponse = dmSecurity.instance().getBrowseIndexingPath(objPathRequest);
						if (objResponse != null && !string.IsNullOrEmpty(objResponse.contentIndexingPath))
						{
							triplet = objResponse.contentIndexingPath;
							triplet = triplet.Replace(CVX012_DELIMITER, CVX12_DELIMITER);
							triplet = triplet.Replace(CVX015_DELIMITER, CVX15_DELIMITER);

							String sDelim = triplet[0] == '/' ? "/" : @"\";
							String strTokenStart = sDelim + "mail";
							String strTokenToReplace = sDelim + tripleStartWithNoBackSlash;

							if (triplet.StartsWith(strTokenStart, StringComparison.CurrentCultureIgnoreCase))
							{
								int nIndexOf = triplet.IndexOf(strTokenStart, StringComparison.CurrentCultureIgnoreCase);
								if (nIndexOf > -1)
									triplet = String.Concat(strTokenToReplace, triplet.Substring(nIndexOf + strTokenStart.Length));
							}

							GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Modified LN Browse path is :[{0}]", triplet);

							//// To Save into Local Cache
							cacheBrowsePath(triplet);
						}
						else
						{
							serviceResp.errList.Add(utils.AddError(9514, String.Format("Could not retrive info for the user [{0}] to perform LN restore to Mailbox operation", objPathRequest.nsfFileOrGUID), funcName));
						}
					}
					else
					{
						serviceResp.errList.Add(utils.AddError(9513, "request cant be created or NSF file is null", funcName));
					}
				}
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException(funcName, ex);
			}
			return triplet;
		}


		/// <summary>
		/// Stores only a non-empty path, and only when the impersonation token is not blank. The
		/// entry is keyed by that token under LN_BROWSE_PATH, which is where getBrowseIndexingPath
		/// looks first.
		/// </summary>
		void cacheBrowsePath(string browsePath)
		{
			if (!string.IsNullOrEmpty(browsePath) && !string.IsNullOrWhiteSpace(browseReq.header.impersonateUserToken))
			{
				// Cache Path						
				CacheImpl.AddToCustomEntity("LN_BROWSE_PATH", browsePath, browseReq.header.impersonateUserToken);
			}
		}


		/// <summary>
		/// Reads the same cache entry as getBrowseIndexingPath, but returns an empty string instead
		/// of null on a miss.
		/// </summary>
		string getCacheBrowsePath()
		{
			object objBrowsePath = CacheImpl.Get("LN_BROWSE_PATH", this.browseReq.header.impersonateUserToken);
			return (objBrowsePath != null) ? objBrowsePath.ToString() : string.Empty;
		}
		protected override void createBrowseServiceRequest(WebServiceReq _browseReq)
		{
			base.createBrowseServiceRequest(_browseReq);
		}

	}


	public class MailBrowseImpl : BrowseImpl
	{
		/// <summary>
		/// These are the prefixes the Exchange and Lotus Notes rewrites put in place of the leading
		/// mailbox token. The Exchange rewrite uses the version with the backslash, and the Lotus
		/// Notes rewrite adds its own detected separator.
		/// </summary>
		public const string tripleStart = @"\MailBox";
		public const string tripleStartWithNoBackSlash = "MailBox";
		/// <summary>
		/// Holds the resolved browse path once getBrowseIndexingPath succeeds. Until then it holds
		/// this format template with placeholders {0} to {4}.
		/// </summary>
		public String triplet = @"{4}\{0}{3}{1}{3}{2}";

		public MailBrowseImpl() : base()
		{
		}
		public MailBrowseImpl(DM2ContentIndexingDataContract.WebServiceReq _browseReq) : base(_browseReq)
		{
		}

		protected override bool validateComplianceMode()
		{
			return true;
		}


		protected override bool validateEndUserMode()
		{
			const String funcName = "MailBrowseImpl:validateEndUserMode";
			GlobalInitializer.getLogger().DebugLvl(funcName, 3, "End user validation not required.");
			return true;
		}

		/// <summary>
		/// Mail browsing leaves srcPath as supplied in both modes.
		/// </summary>
		protected override void setEndUserSrcPath()
		{
		}


		protected override void setComplianceSrcPath()
		{
		}


		/// <summary>
		/// Returns null for UNKNOWN or when no UserInfo is cached under "USERINFO_OBJECT_FOR_" plus
		/// the impersonation token. Lotus Notes requests carry the client name and the user's alias
		/// name. Other types carry the user GUID in octet format, or an empty string when the GUID
		/// is missing, which both callers report as error 9513.
		/// </summary>
		protected GetBrowseIndexingPathReq createBrowseIndexingPathReq(CIBrowseReqType browseReqType)
		{
			const String funcName = "MailBrowseImpl:createBrowseIndexingPathReq";
			GetBrowseIndexingPathReq objRequest = null;

			if (browseReqType != CIBrowseReqType.UNKNOWN)
			{
				UserInfo objUserInfo = (UserInfo)CacheImpl.Get("USERINFO_OBJECT_FOR_" + browseReq.header.impersonateUserToken, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.LOCAL_USERINFO);
				if (objUserInfo != null)
				{
					objRequest = new GetBrowseIndexingPathReq();
					objRequest.BrowseReqType = browseReqType;
					if (browseReqType == CIBrowseReqType.LOTUSNOTESRESTORETOMAILBOX)
					{
						objRequest.clientName = this.browseReq.header.clientName;
						objRequest.nsfFileOrGUID = objUserInfo.aliasName;
					}
					else
					{
						objRequest.nsfFileOrGUID = (!string.IsNullOrEmpty(objUserInfo.userGuid)) ? DM2WebLib.Utilities.GetOctetFormatGuid(objUserInfo.userGuid) : string.Empty;
					}
				}
				else
				{
					GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Userinfo is not present in cache");
				}
			}
			return objRequest;
		}
	}


	public class WBABrowseImpl : FileBrowseImpl
	{
		public WBABrowseImpl() : base()
		{
		}
		public WBABrowseImpl(DM2ContentIndexingDataContract.WebServiceReq _browseReq)
			: base(_browseReq)
		{
		}
		protected override void createBrowseServiceRequest(WebServiceReq _browseReq)
		{
			base.createBrowseServiceRequest(_browseReq);
		}
	}
}
