/*
 * Sets up Exchange mailbox searches: it decides which clouds count as Exchange index servers,
 * which mailbox kinds (user, journal, SMTP) a request may cover, and which subclients, data
 * sources and query servers follow from that. Initialize must run first, because it fills the
 * shared state that later steps read: the virtual-cloud flag, the cloud's mailbox type, the
 * requested email view and, for end users, the mailbox GUIDs of the user and any delegates.
 * Subsource types become mailbox property values, and those values filter the subclients. Data
 * sources are then built from the subclients, with journal and user-mailbox collections added
 * explicitly. For virtual clouds, the data sources are grouped per cloud and every resulting
 * server is rescoped to the searched cloud.
 */
using static Pelvevel.InfoRetrieval.Constants;
using CVIRPlugin.Models;
using CVManagedLoggerStandard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyticsEngineImpl = com.pelvevel.biz.common.AnalyticsEngineImpl;
using CVOperationLib;
using DM2WebLib;
using DM2WebDB;
using AppMsg;
using static DM2WebDB.dmClient;
using static DM2WebDB.dmSubclientDataSourceInfo;
using DM2WebLib.Utils;
using static DM2WebDB.dmSubclient;
using Encryption = DM2WebDB.Encryption;
using DM2WebLib.CustomGen;
using CVGlobalLoggerDomainStandard;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.common;
using SubclientDataSourceInfo = DM2WebDB.SubclientDataSourceInfo;

namespace com.pelvevel.biz.search
{
  /// <summary>
  /// Search implementation registered under the "Exchange Index" server type, overriding the base
  /// steps that choose servers, subsources, subclients and data sources.
  /// </summary>
  public class ExchangeIndexServerImpl : IndexServerImpl
  {
    /// <summary>
    /// Bit flags, so values combine: UserMailbox | JournalMailbox is 3.
    /// </summary>
    [Flags]
    private enum DisplayCoreResults
    {
      None = 0,
      UserMailbox = 1,
      JournalMailbox = 2
    }

    /// <summary>
    /// Reads the display-mode setting on every access and tests only the Clouds bit.
    /// </summary>
    public static bool ShowClouds => ((ExchangeServerDisplayMode)DM2WebDB.dmSetting.GetExchangeServerDisplayMode()).HasFlag(ExchangeServerDisplayMode.Clouds);

    /// <summary>
    /// Reads the display-mode setting on every access; when the Engines bit is clear,
    /// GetExchangeServers drops analytics-engine servers.
    /// </summary>
    public static bool ShowEngines => ((ExchangeServerDisplayMode)DM2WebDB.dmSetting.GetExchangeServerDisplayMode()).HasFlag(ExchangeServerDisplayMode.Engines);
    private const string COLLECTION_PROP_NAME = "backupsetguid";
    /// <summary>
    /// Set in Initialize; switches how subsource types, subclient info and query servers are
    /// chosen.
    /// </summary>
    private bool _virtualCloud;
    /// <summary>
    /// Null until IsEndUserSecurityBasedOnMailboxOwnerShip is first read, then holds the cached
    /// preference so the lookup runs once per instance.
    /// </summary>
    private bool? _mailboxOwnerShip;
    /// <summary>
    /// Default until Initialize replaces it with the mailbox type reported for the cloud.
    /// </summary>
    private SearchProviderSubType _exchangeMailboxType = SearchProviderSubType.ExchangeEnterpriseUserMailbox;
    /// <summary>
    /// Filled only in end-user mode; read by GetUserMailboxSubclientsForEndUser and
    /// GetStaticUserMbxCoreIds.
    /// </summary>
    private List<String> _allUserGuids;
    /// <summary>
    /// Null unless the request marked its email view as set; null is treated as allowing every
    /// mailbox kind.
    /// </summary>
    private EmailViewType _emailView;


    public ExchangeIndexServerImpl() : base("Exchange Index")
    {
    }

    /// <summary>
    /// Keeps the first server returned for each cloudID, so servers A and B on cloud 5 plus C on
    /// cloud 7 yield A and C; returns null when the lookup returns null.
    /// </summary>
    public static List<CIServer> GetExchangeServers()
    {
      var analyticsEngines = AnalyticsEngineImpl.GetServers("Exchange Index");
      if (analyticsEngines != null && analyticsEngines.Any())
      {
        analyticsEngines = analyticsEngines.GroupBy(server => server.cloudID).Select(server => server.FirstOrDefault()).ToList();
        // Deduplication happens before this filter, so a cloud whose first server is an analytics
        // engine disappears entirely rather than falling back to another server of that cloud.
        if (analyticsEngines != null && analyticsEngines.Any() && !ShowEngines)
        {
          analyticsEngines.RemoveAll(server => server.serverType == AppMsg.CloudServerType.analyticsengine);
        }
      }
      return analyticsEngines;
    }

    /// <summary>
    /// Get Exchange Virtual clouds but without any filters . i.e users can see all exchange virtual clouds even if it has no permissions
    /// to subcleints in it
    /// </summary>
    /// <param name="cloudId"></param>
    /// <returns>It returns a collection of isExchange type and subprovider type for the virtual cloud</returns>
    public static Tuple<bool, SearchProviderSubType> IsExchangeVirtualCloud(int cloudId)
    {
      SearchProviderSubType exchangeMailboxType = SearchProviderSubType.ExchangeEnterpriseUserMailbox;
      // The out argument overwrites the initial value, so the returned subtype is whatever the
      // lookup reports even when isExchange is false.
      var isExchange = DM2WebDB.dmFastServer.IsExchangeIndexServerCloud(cloudId, out exchangeMailboxType);
      return Tuple.Create(isExchange, exchangeMailboxType);
    }

    /// <summary>
    /// A cloud qualifies either as an Exchange virtual cloud or by having at least one "Exchange
    /// Index" server under that cloud id.
    /// </summary>
    public static bool IsExchangeIndexServer(int cloudId)
    {
      bool isExchange = IsExchangeVirtualCloud(cloudId).Item1;
      if (!isExchange)
      {
        var exchangeIndexServer = AnalyticsEngineImpl.GetServers("Exchange Index", cloudId);
        isExchange = exchangeIndexServer != null && exchangeIndexServer.Any();
      }
      GlobalInitializer.getLogger().DebugLvl("IsExchangeINdexServer", 10, "returns {0}", isExchange);

      return isExchange;
    }

    protected override List<CIServer> GetServers()
    {
      return GetExchangeServers();
    }

    /// <summary>
    /// subsources types are like user mail and journal. this subsource types are stored as property in subclient properties.
    /// If subsourcetype is available here . then downstream query phase (i.e chooser) will query with appropriate subclinet list
    /// </summary>
    /// <returns></returns>
    protected override List<CloudSubSourceType> GetSubSourceTypes()
    {
      // Every branch below either assigns a list or throws, so the method never returns null.
      List<CloudSubSourceType> subSourceType = null;
      if (_virtualCloud) /// if virtual cloud is chosen usermail, journalmail and smtpmail subclient types become irrevelant
      {
        // A journal virtual cloud accepts the view if journal or SMTP is selected, or no view is
        // set, and then returns both kinds; a view with only smtpmailbox true still yields
        // JOURNALMAIL and SMTPMAIL.
        if ((_exchangeMailboxType == SearchProviderSubType.ExchangeEnterpriseJournalMailbox) && ((_emailView?.journalmailbox ?? true) || (_emailView?.smtpmailbox ?? true)))
        {
          subSourceType = new List<CloudSubSourceType> { CloudSubSourceType.JOURNALMAIL, CloudSubSourceType.SMTPMAIL };
        }
        else if (_exchangeMailboxType == SearchProviderSubType.ExchangeEnterpriseUserMailbox && (_emailView?.usermailbox ?? true))
        {
          subSourceType = new List<CloudSubSourceType>() { CloudSubSourceType.USERMAIL };
        }
        else
        {
          // Reached when the view excludes the cloud's own mailbox kind, for example a
          // user-mailbox virtual cloud with usermailbox false, or any other mailbox type.
          throw new CustomException(1001, "The data type selection is not valid for current cloud");
        }
      }
      else
      {
        if (_mode == SiteMode.EndUser)
        {
          // With ownership-based security, end users are limited to user mailboxes; otherwise they
          // search journal and SMTP mail.
          if (IsEndUserSecurityBasedOnMailboxOwnerShip)
          {
            subSourceType = new List<CloudSubSourceType> { CloudSubSourceType.USERMAIL };
          }
          else
          {
            subSourceType = new List<CloudSubSourceType> { CloudSubSourceType.SMTPMAIL, CloudSubSourceType.JOURNALMAIL }; ;
          }
        }
        else
        {
          // Each kind selected in the view is added; with no view all three are added, and a view
          // clearing all three gives an empty list.
          subSourceType = new List<CloudSubSourceType>();
          if (_emailView == null || _emailView.usermailbox)
          {
            subSourceType.Add(CloudSubSourceType.USERMAIL);
          }
          if (_emailView == null || _emailView.journalmailbox)
          {
            subSourceType.Add(CloudSubSourceType.JOURNALMAIL);
          }
          if (_emailView == null || _emailView.smtpmailbox)
          {
            subSourceType.Add(CloudSubSourceType.SMTPMAIL);
          }
        }
      }
      return subSourceType;
    }

    protected override void Initialize(CVSearchReq req, int cloudId, UserGalaxySecurityInfo secInfo)
    {
      // The inherited _mode and _cloudId are read only after the base initialization has run.
      base.Initialize(req, cloudId, secInfo);
      if (_mode == SiteMode.EndUser)
      {
        _allUserGuids = GetAllUserGuids(req);
      }
      if (IsExchangeIndexServer(_cloudId) == false)
      {
        // Fails before any virtual-cloud state is set, so a non-Exchange cloud never reaches
        // subclient lookup.
        throw new Exception(String.Format("Cloud: {0} is not of type exchange index server", _cloudId));
      }

      var isVirtualCloudWithMbxType = IsExchangeVirtualCloud(_cloudId);
      _virtualCloud = isVirtualCloudWithMbxType.Item1;
      _exchangeMailboxType = isVirtualCloudWithMbxType.Item2;
      // When the view flag is absent or false, _emailView keeps its previous value, which is null
      // on a fresh instance.
      if (req.advSearchGrp?.isemailViewSet ?? false)
      {
        _emailView = req.advSearchGrp.emailView;
      }
    }

    /// <summary>
    /// For each non-null filter, it takes the first entry whose field is exactly CUSTODIAN_NAME and
    /// the first whose field is exactly CVOWNER (ordinal, case-sensitive), then appends their
    /// values; duplicates are kept, and a null or empty input gives an empty list.
    /// </summary>
    private static List<string> GetCVOwnersFromFilter(List<CVSearchFilter> emailFilter)
    {
      var cvowners = new List<string>();
      if (emailFilter != null && emailFilter.Count > 0)
      {
        var ownerFieldKeys = new List<string>() { "CUSTODIAN_NAME", "CVOWNER" };
        foreach (var filter in emailFilter)
        {
          if (filter != null && filter.filters != null && filter.filters.Count > 0)
          {
            foreach (var ownerField in ownerFieldKeys)
            {
              var cvOwnerFV = filter.filters.FindIndex(item => string.Equals(item.field, ownerField) && item.fieldValues != null);
              if (cvOwnerFV != -1)
              {
                cvowners.AddRange(filter.filters[cvOwnerFV].fieldValues.values);
              }
            }
          }
        }
      }
      return cvowners;
    }

    /// <summary>
    /// Each group contributes owners from both its filter list and its single filter, in that
    /// order.
    /// </summary>
    private static List<string> GetCVOwnersFromSearchReq(List<CVSearchGroup> emailGrps)
    {
      var cvowners = new List<string>();
      if (emailGrps != null && emailGrps.Count > 0)
      {
        foreach (var emailGrp in emailGrps)
        {
          cvowners.AddRange(GetCVOwnersFromFilter(emailGrp.filters));
          // The single filter is wrapped in a list; a null filter is skipped by the null check
          // inside GetCVOwnersFromFilter.
          cvowners.AddRange(GetCVOwnersFromFilter(new List<CVSearchFilter>() { emailGrp.filter }));
        }
      }
      return cvowners;
    }

    /// <summary>
    /// Item1 is true when a query param named ENABLE_ALL_DELEGATE_SEARCH has value "true", both
    /// compared case-insensitively; Item2 gathers owners from the email filter groups and the
    /// supplementary group and is never null.
    /// </summary>
    public static Tuple<bool, List<string>> GetDelegateInformation(CVSearchReq req)
    {
      var cvowners = new List<string>();
      bool specialFlag = false;
      if (req.searchProcessingInfo?.queryParams != null && req.searchProcessingInfo.queryParams.Count > 0)
      {
        specialFlag = req.searchProcessingInfo.queryParams.FindIndex(param => string.Equals(param.param, "ENABLE_ALL_DELEGATE_SEARCH", StringComparison.OrdinalIgnoreCase)
                                                                                && param.value.Equals("true", StringComparison.OrdinalIgnoreCase)) != -1;
      }
      if (req.advSearchGrp != null && req.advSearchGrp.emailFilter != null && req.advSearchGrp.emailFilter.Count > 0)
      {
        cvowners.AddRange(GetCVOwnersFromSearchReq(req.advSearchGrp.emailFilter));
      }
      if (req.advSearchGrp != null && req.advSearchGrp.emailSupplementaryGroup != null)
      {
        cvowners.AddRange(GetCVOwnersFromSearchReq(new List<CVSearchGroup>() { req.advSearchGrp.emailSupplementaryGroup }));
      }
      return Tuple.Create(specialFlag, cvowners);
    }

    /// <summary>
    /// Falls back to the given GUID when the lookup returns no user info or no userGuid; if the
    /// result is still blank, it logs an error and returns the input unchanged.
    /// </summary>
    protected string GetMailboxGUID(string userGuid)
    {
      var mailboxUserInfo = BaseSearchCriteria.GetMailBoxUserInfo(0, userGuid);
      var mailboxGUID = mailboxUserInfo?.userGuid ?? userGuid;
      GlobalInitializer.getLogger().DebugLvl("ExchangeIndexServerImpl:GetMailboxGUID", 10, "MailboxGUID of user [" + userGuid + "] translated to [" + mailboxGUID + "]");
      if (string.IsNullOrWhiteSpace(mailboxGUID))
      {
        GlobalInitializer.getLogger().Error("ExchangeIndexServerImpl:GetMailboxGUID", "Failed to determine MailboxGUID of user [{userGuid}].");
        mailboxGUID = userGuid;
      }

      return mailboxGUID;
    }

    /// <summary>
    /// Gets all guids which user can see his subclients i.e user maibox for. This shows
    /// new subclient for delegate userguids as well as delegate searches
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private List<string> GetAllUserGuids(CVSearchReq req)
    {
      var allUserGuids = new List<string>() { GetMailboxGUID(req.userInformation.userGuid) };
      var delegateInfo = GetDelegateInformation(req);
      bool specialFlag = delegateInfo.Item1;
      var cvowners = delegateInfo.Item2;
      if (specialFlag || (cvowners?.Count > 0))
      {
        GlobalInitializer.getLogger().DebugLvl("ExchangeIndexServerImpl:GetAllUserGuids", 5, "cvowners specified in search req [{0}]", StringUtil.JoinValues(";", cvowners));
        GlobalInitializer.getLogger().DebugLvl("ExchangeIndexServerImpl:GetAllUserGuids", 2, "Going to fetch delegate information for user", req.userInformation.userName);
        string userAndGroupGUIDs = string.Empty;
        // Group GUIDs take part in the delegate lookup only when the delegation setting equals 1;
        // otherwise an empty string is passed.
        if (SearchUtils.GetUserGroupMailboxDelegationSetting() == 1)
        {
          userAndGroupGUIDs = SearchUtils.GetUserAndGroupGUIDS(req.userInformation.userName, req.userInformation.userGuid);
        }
        var mbUserDelegates = new global::com.pelvevel.biz.dataService.MBUserDelegateMapImpl();
        var dataServiceResult = new DataServiceResp();
        mbUserDelegates.execute(ref dataServiceResult, serviceType: 0, req.userInformation.userGuid, userAndGroupGUIDs);
        if (dataServiceResult != null)
        {
          foreach (var delegateMap in dataServiceResult.listOfDelegates)
          {
            // The flag takes precedence over the owner list, so named owners do not narrow an
            // all-delegate search.
            if (specialFlag)
            {
              allUserGuids.Add(delegateMap.userGUID);
            }
            else
            {
              if (cvowners.Any(s => string.Equals(s, delegateMap.userGUID, StringComparison.OrdinalIgnoreCase)))
              {
                allUserGuids.Add(delegateMap.userGUID);
              }
            }
          }
        }
      }
      GlobalInitializer.getLogger().DebugLvl("ExchangeIndexServerImpl:GetAllUserGuids", 2, "Going to fetch subclient information for user guids [{0}]", StringUtil.JoinValues(";", allUserGuids));
      return allUserGuids;
    }

    /// <summary>
    /// This method implements exchange specfic datasources for querying
    /// 1. If user is security is to get all subclients assigned to him then its based upon his claim.
    ///     If user has any claim to journalmbx then journalmbx collection is added to query
    /// 2. Additional Custodians feature; in which if additional custodian is present in the search then respective core user mailbox has to be added
    /// 3. if Additional Cores are explicitly mentioned then it has to be used directly
    /// </summary>
    /// <param name="dataSources"></param>
    /// <returns></returns>
    protected override List<CIServer> GetCIServersFromDataSources(List<DataSourceCollectionInfo> dataSources)
    {
      var cis = new List<CIServer>();
      if (_virtualCloud)
      {
        //Virtual exchange cloud do not have additional coreids. data sources need to be grouped by cloud
        foreach (var dsc in dataSources.GroupBy(g => g.CloudId))
        {
          var leaderCloud = AnalyticsEngineImpl.GetLeaderNode(dsc.Key).Clone();
          cis.AddSafeRange(BuildCIServerFromDataSources(leaderCloud, dsc.Select(g => g).ToList()));
        }
        if (CustomExtensionCommon.IsSet(_caseSearchMode, ComplianceSearchMode.DataIndexing) == false)
        {
          //Exchange virtual cloud is per se database
          var managedBy = DM2WebDB.dmFastServer.AppGetExchangeVirtualClouds(_cloudId);
          cis.AddSafeRange(managedBy);
        }
        cis?.ForEach(s =>
        {
          //Make virtual cloud scoped QueryNode
          s.cloudID = _cloudId;
        });

      }
      else
      {
        // Non-virtual clouds use the generic server building from the base class.
        cis = base.GetCIServersFromDataSources(dataSources);
      }
      return cis;
    }

    protected override List<DataSourceCollectionInfo> GetEndUserModeDataSources()
    {
      // A virtual cloud uses its own mailbox type; otherwise ownership-based security selects user
      // mailboxes, and anything else selects journal mailboxes.
      var subSourceType = (_virtualCloud) ? _exchangeMailboxType : (IsEndUserSecurityBasedOnMailboxOwnerShip ? SearchProviderSubType.ExchangeEnterpriseUserMailbox : SearchProviderSubType.ExchangeEnterpriseJournalMailbox);
      if (subSourceType == SearchProviderSubType.ExchangeEnterpriseUserMailbox)
      {
        List<int> usermbxSubclients = GetUserMailboxSubclientsForEndUser();
        // Restricts permitted subclients to the user's mailbox subclients: permitted [10,11,12]
        // and user [11,14] leave [11]; an empty result aborts with error 3013.
        _permittedAppIds = _permittedAppIds?.Intersect(usermbxSubclients)?.ToList();
        if (_permittedAppIds == null || _permittedAppIds.Count == 0)
        {
          string message = "Unable to find any usermbx subclients where user [" + _userGuid + "] has permission. Abandoning search ";
          throw new CustomException(3013, message);
        }
      }
      var subclients = GetSubclientsInfo(false);
      var dataSources = GetDataSources(subclients);
      return dataSources;
    }

    /// <summary>
    /// For enduser mode and cloud mode i.e dependent cloud 
    /// it fetches set of user mailbox subclient for user security.
    /// </summary>
    /// <returns> usermbx subclients for the user</returns>
    protected virtual List<int> GetUserMailboxSubclientsForEndUser()
    {
      var dbClient = new DM2WebDB.dmClient();

      var userAppIds = dbClient.GetVirtualExchangeSubClientsForUser(_allUserGuids, SearchProviderSubType.ExchangeEnterpriseUserMailbox)?.SelectMany(d => d.Value)?.ToList();

      if (userAppIds == null || userAppIds.Count == 0)
      {
        string message = "Unable to find any usermbx subclient for user " + _userGuid + ". Abandoning search";
        throw new CustomException(3013, message);
      }

      return userAppIds;
    }

    /// <summary>
    /// Unknown subsource types fall back to the user-mailbox value, and SMTP mail maps to the
    /// ElasticServiceServiceName subtype value.
    /// </summary>
    protected int MailboxProperty(CloudSubSourceType subSourceType)
    {
      switch (subSourceType)
      {
        case CloudSubSourceType.USERMAIL:
          return (int)SearchProviderSubType.ExchangeEnterpriseUserMailbox;
        case CloudSubSourceType.JOURNALMAIL:
          return (int)SearchProviderSubType.ExchangeEnterpriseJournalMailbox;
        case CloudSubSourceType.SMTPMAIL:
          return (int)SearchProviderSubType.ElasticServiceServiceName;
        default:
          return (int)SearchProviderSubType.ExchangeEnterpriseUserMailbox;
      }
    }

    protected override List<SubclientDataSourceInfo> GetSubclientsInfo(bool caseClients)
    {
      // GetSubSourceTypes may throw error 1001 here for a virtual cloud whose view excludes its
      // mailbox kind.
      var mailboxProps = GetSubSourceTypes()?.Select(t => MailboxProperty(t))?.ToList();
      var subclients = new List<SubclientDataSourceInfo>();
      var filteredSubclients = GetFilteredSubclients(caseClients);
      if (_virtualCloud && filteredSubclients?.Count > 0)
      {
        //If cloudMode is switched on then each virtual-cloud will be nested.So need CloudType as AyalyticsEngine
        //For virtual-cloud, cloudId is the index server cloud.
        subclients = DM2WebDB.dmSubclientDataSourceInfo.GetSubclientsInfo(filteredSubclients, AppMsg.CloudServerType.analyticsengine, mailboxProps);
      }
      else if (filteredSubclients?.Count > 0)
      {
        //In case of generic approach, we need to get subclient info for that specific indexing cloud
        subclients = DM2WebDB.dmSubclientDataSourceInfo.GetSubclientsInfo(filteredSubclients, _cloudId, mailboxProps);
      }

      // An empty result always throws; the error code depends on whether case clients were
      // requested.
      if (subclients == null || subclients.Count == 0)
      {
        throw new CustomException((caseClients) ? ErrorCode.RECALL_SOURCE_SUBCLIENT_NOT_FOUND : ErrorCode.CAP_ACCESSRESTRICTED_HOMEPAGE, "No subclients appicable to search for current user and criteria");
      }
      return subclients;
    }

    ///This method implements virtual exchange cloud specific datasources
    protected override List<DataSourceCollectionInfo> GetDataSources(List<SubclientDataSourceInfo> subclients, bool caseClients = false)
    {
      // Journal and user-mailbox collections are added only outside cloud mode and for non-case
      // searches.
      var dataSourceCollectionInfo = base.GetDataSources(subclients, caseClients);
      if (!_cloudMode && caseClients == false)
      {
        //if virtualCloud is in cloudMode we will nest the cloud and hence this property need not go down anymore
        var journalDsis = GetJournalDataSources(subclients);
        // The base call may return null, so a list is created before the extra sources are
        // appended.
        dataSourceCollectionInfo = dataSourceCollectionInfo ?? new List<DataSourceCollectionInfo>();
        dataSourceCollectionInfo.AddSafeRange(journalDsis);

        //If additional mailbox core is available we have to query it explicitly
        var userDsis = GetUserMbxDataSources(subclients);
        dataSourceCollectionInfo = dataSourceCollectionInfo ?? new List<DataSourceCollectionInfo>();
        dataSourceCollectionInfo.AddSafeRange(userDsis);            
      }

      return dataSourceCollectionInfo;
    }

    /// <summary>
    /// Selects analytics-engine subclients with DataSourceId 0 whose property is the journal or
    /// SMTP value, and adds one journal collection per distinct cloud; returns null when none
    /// match.
    /// </summary>
    protected List<DataSourceCollectionInfo> GetJournalDataSources(List<SubclientDataSourceInfo> subclients)
    {
      List<DataSourceCollectionInfo> dataSourceCollectionInfo = null;
      var journalSubclients = subclients?.Where(s => s.CloudType == AppMsg.CloudServerType.analyticsengine && s.DataSourceId == 0 &&
                                          (Convert.ToInt32(s.Property) == (int)SearchProviderSubType.ExchangeEnterpriseJournalMailbox
                                          || Convert.ToInt32(s.Property) == (int)SearchProviderSubType.ElasticServiceServiceName))?.ToList();
      if (journalSubclients?.Count > 0)
      {
        dataSourceCollectionInfo = new List<DataSourceCollectionInfo>();
        foreach (var js in journalSubclients.GroupBy(js => js.CloudId))
        {
          GlobalInitializer.getLogger().DebugLvl("ExhcangeIndexServerImpl:GetJournalDataSources", 4, string.Format("Cloud [{0}] JournalMbx not migrated. So explicitly adding journalmbx collectionName", js.Key));
          dataSourceCollectionInfo.Add(new DataSourceCollectionInfo()
          {
            CloudId = js.Key,
            CollectionName = Pelvevel.InfoRetrieval.Constants.CICorePrefix.JournalMbx,
            MultiNodeDataSourceId = 0,
            SchemaVersion = 1
          });
        }
      }
      return dataSourceCollectionInfo;
    }

    /// <summary>
    /// End users get the core ids mapped to their GUIDs, with negative ids dropped; every other
    /// mode gets the fixed range 0 through 7.
    /// </summary>
    protected List<int> GetStaticUserMbxCoreIds()
    {
      List<int> coreIds = new List<int>();
      if (_mode == SiteMode.EndUser)
      {
        coreIds = new DM2WebDB.dmClient().GetCoreIds(_allUserGuids);
        coreIds?.RemoveAll(id => id < 0);
      }
      else
      {
        coreIds = Enumerable.Range(0, 8).ToList();
      }
      return coreIds;
    }

    /// <summary>
    /// For each cloud owning analytics-engine user-mailbox subclients with DataSourceId 0, adds one
    /// collection per core id, named by the user-mailbox prefix followed by the id. In admin mode
    /// that gives 8 collections per cloud, so two clouds give 16. Returns null when no subclient
    /// matches.
    /// </summary>
    protected List<DataSourceCollectionInfo> GetUserMbxDataSources(List<SubclientDataSourceInfo> subclients)
    {
      List<DataSourceCollectionInfo> dataSources = null;
      var usermbxSubclients = subclients?.Where(s => s.CloudType == AppMsg.CloudServerType.analyticsengine && s.DataSourceId == 0 &&
                                          (Convert.ToInt32(s.Property) == (int)SearchProviderSubType.ExchangeEnterpriseUserMailbox))?.ToList();
      if (usermbxSubclients?.Count > 0)
      {
        dataSources = new List<DataSourceCollectionInfo>();
        foreach (var us in usermbxSubclients.GroupBy(us => us.CloudId))
        {
          GlobalInitializer.getLogger().DebugLvl("ExhcangeIndexServerImpl:GetUserMbxDataSources", 4, string.Format("Cloud [{0}] usermbx not migrated. So explicitly adding usermbx cores", us.Key));
          // Core ids are looked up again for every cloud group.
          GetStaticUserMbxCoreIds()?.ForEach(id =>
          {
            dataSources.Add(new DataSourceCollectionInfo()
            {
              CloudId = us.Key,
              CollectionName = String.Format("{0}{1}", Pelvevel.InfoRetrieval.Constants.CICorePrefix.UserMbx, id),
              MultiNodeDataSourceId = 0,
              SchemaVersion = 1
            });
          });
        }
      }
      return dataSources;
    }

    private bool IsEndUserSecurityBasedOnMailboxOwnerShip
    {
      get
      {
        // The preference is fetched only on the first read; later reads use the cached value.
        if (!_mailboxOwnerShip.HasValue)
        {
          _mailboxOwnerShip = IsEndUserSecurityBasedOnMailboxOwnership(_userGuid, _cloudId);
        }
        return _mailboxOwnerShip ?? true; //defaults to default mailbox
      }
    }

    /// <summary>
    /// True only when the stored preference equals MailboxOwnership ignoring case; any other value,
    /// including null, gives false.
    /// </summary>
    public static bool IsEndUserSecurityBasedOnMailboxOwnership(string userGuid, int cloudId)
    {
      var endUserSecurityPref = new UserPreferences().getEndUserSecurityPreference(userGuid, cloudId);
      return (String.Equals(endUserSecurityPref, UserPreferences.MailboxOwnership, StringComparison.OrdinalIgnoreCase)) ? true : false;
    }

    /// <summary>
    /// Returns a routing key only for an emails-only request carrying a user GUID, under
    /// ownership-based security, with no delegate search flag and no named owners; otherwise it
    /// returns null. The cloud id comes from the first listed server, or 0 when there is none.
    /// </summary>
    public static string GetRoutingKey(CVSearchReq req)
    {
      string routingKey = null;
      // With no servers listed, cloud id 0 is passed to the preference lookup.
      int cloudId = (req != null && (req.listOfCIServer?.Count > 0)) ? req.listOfCIServer.First().cloudID : 0;
      if (req != null && SearchUtils.IsEmailsOnlyReq(req))
      {
        if (!string.IsNullOrEmpty(req.userInformation?.userGuid))
        {
          if (IsEndUserSecurityBasedOnMailboxOwnership(req?.userInformation?.userGuid, cloudId))
          {
            var delegateInfo = GetDelegateInformation(req);
            if (!(delegateInfo.Item1 || ((delegateInfo?.Item2?.Count ?? 0) > 0)))
            {
              //Note: Due to regex requirement of route-user-key of '-' has to be "X". No hypen"-" is accepted in routingkey by cvntg
              routingKey = req.userInformation.userGuid.Replace('-', 'X');
            }
          }
        }
      }

      return routingKey;
    }
  }
}
