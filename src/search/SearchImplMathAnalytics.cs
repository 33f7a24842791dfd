/*
 * Prepares a search request for the math analytics index by checking the user, working out which
 * client IDs the request covers, and choosing the search servers to query. prepareForSearch finds
 * the request type and gathers client IDs, either through the galaxy security check or from the
 * first galaxy filter group. It then runs ensureCIServer, processQueryParameters and
 * ensureDomainsForDiscovery in that order, stopping at the first that fails. ensureCIServer fills
 * req.listOfCIServer, either with all math analytics servers for the client IDs or with one server
 * built for the user's cloud. The request can go ahead only if that list ends up non-empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using databrowseMsg;
using DM2WebDB;
using DM2WebDB.sea;
using WebClientLib;
using webHelper;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.sea;

using System.Security.Cryptography.X509Certificates;


namespace com.pelvevel.biz.search
{
	public class SearchImplMathAnalytics : SearchImpl
	{
		/// <summary>
		/// The site mode is ignored, so this class always searches with the math analytics Solr
		/// criteria.
		/// </summary>
		protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
		{
			return new SolrMathAnalyticsSearchCriteria();
		}

		protected override bool prepareForSearch(CVSearchReq req)
		{
			bool rsltBool = false;
			try
			{
				if (req.userInformation != null)
				{
					if (ExpandUserInfo(req.userInformation))
					{
						// Stays null unless one of the two branches below fills it, and it is
						// passed to ensureCIServer either way.
						List<int> ccharIDs = null;
						bool bValidInput = false;
						SearchReqType reqType = SearchUtils.GetSearchReqType(req);
						//SearchReqType.GALAXY
						if (SearchReqType.GALAXY == reqType)
						{
							bValidInput = ensureGalaxySecurity(req, out ccharIDs);
						}
						//SearchReqType.POST_RECALL format
						else if (SearchReqType.POST_RECALL == reqType)
						{
							bValidInput = true;
							if (req.advSearchGrp.galaxyFilter != null)
							{
								// Only the first galaxy filter group is read. Without a galaxy
								// filter the ID list stays null, yet the input still counts as
								// valid.
								CVGalaxySecurityGroup sec = req.advSearchGrp.galaxyFilter[0];
								ccharIDs = new List<int>();
								foreach (CVGalaxySecurityClient client in sec.clients)
								{
									ccharIDs.Add(client.clientId);
								}
							}
						}

						// The && chain stops at the first false step. For any request type other
						// than GALAXY or POST_RECALL, bValidInput stays false and none of these
						// steps run.
						rsltBool = bValidInput && ensureCIServer(req, ccharIDs) && processQueryParameters(req) && ensureDomainsForDiscovery(req);
					}
				}
				else
				{
					GlobalInitializer.getLogger().DebugLvl("SearchImpl::prepareForSearch(MathAnalytics)()", 1, "No user information found in search request", new object[0] { });
				}
			}
			catch (Pelvevel.InfoRetrieval.NoAssociatedClientsException exNac)
			{
				GlobalInitializer.getLogger().logException("SearchImpl::prepareForSearch(MathAnalytics)()", exNac);
				// A no-associated-clients failure is logged and thrown again to the caller; every
				// other exception is logged and turned into a false result.
				throw exNac;
			}
			catch (Exception ex)
			{
				GlobalInitializer.getLogger().logException("SearchImpl::prepareForSearch(MathAnalytics)()", ex);
				return false;
			}
			return rsltBool;
		}

		protected override bool ensureCIServer(CVSearchReq req, List<int> clientIdList = null)
		{
			SearchReqType reqType = SearchUtils.GetSearchReqType(req);
			if (reqType == SearchReqType.GALAXY)
			{
				// Galaxy requests need at least one app ID in the first galaxy filter group;
				// without one, no servers are looked up at all.
				if (req.advSearchGrp.galaxyFilter[0].appIdList == null || req.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
				{
					GlobalInitializer.getLogger().DebugLvl("SearchImplMathAnalytics::ensureCIServer()", 1, "Unable to determine galaxy security filter for specified user. Search will not yield results.", new object[0] { });
					return false;
				}
			}

			if (reqType == SearchReqType.GALAXY)
			{
				if (clientIdList != null && clientIdList.Count > 0)
				{
					// With a null or empty client list this leaves listOfCIServer as it was, so
					// the final emptiness check decides the result.
					req.listOfCIServer = CIServerImpl.getAllMathAnalyticsServers(clientIdList, requestType);
				}
			}
			else if (reqType == SearchReqType.POST_RECALL)
			{
				string guid = req.userInformation.userGuid;
				int id = dmSecurity.getUserIdFromUserGuid(guid);
				// Only the first client ID is used to find the user's cloud and app type.
				int ccharID = clientIdList[0];
				dbDatasourceHandler cloudHandler = new dbDatasourceHandler();
				Tuple<int, int> cloudIdAndAppType = cloudHandler.GetCloudId(ccharID, id);

				// Both the cloud ID and the app type must be positive. Otherwise no server is set,
				// and the check below returns false unless the request already had servers.
				if ((cloudIdAndAppType.Item1 > 0) && (cloudIdAndAppType.Item2 > 0))
				{
					CIServer seaServer = SEACommonUtils.getSEAServer(cloudIdAndAppType.Item1, cloudIdAndAppType.Item2);

					CIServer ciServer = new CIServer();
					ciServer.hostName = seaServer.hostName;
					ciServer.clientId = seaServer.clientId;
					ciServer.clientName = seaServer.clientName;
					// The copy matches the SEA server field for field except the URL, which has
					// the /solr/cvcorestats path appended to the server's base URL.
					ciServer.cIServerURL = seaServer.cIServerURL + "/solr/cvcorestats";
					ciServer.type = seaServer.type;
					ciServer.version = seaServer.version;
					ciServer.basePort = seaServer.basePort;
					ciServer.cloudID = seaServer.cloudID;
					ciServer.engineName = seaServer.engineName;
					List<CIServer> csList = new List<CIServer>();
					csList.Add(ciServer);

					req.listOfCIServer = csList;
				}
			}
			if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
			{
				GlobalInitializer.getLogger().DebugLvl("SearchImplMathAnalytics::ensureCIServer()", 1, "List of CIServer for MathAnalytics is empty. Search cannot continue.", new object[0] { });
				return false;
			}
			return true;
		}
	}
}
