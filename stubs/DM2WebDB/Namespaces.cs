// Namespaces of the management server's client library that src/ imports (or aliases) without using a member of them.
namespace DM2WebDB.OConst { }
namespace DM2WebDB.dma { }
namespace DM2WebDB.dmSMTPMgr { }
namespace DM2WebDB.Utils { }
namespace DM2WebDB.SoftwareStore { }
namespace DM2WebDB.ConfigMgr { }
namespace DM2WebDB.Cacheable { }
namespace DM2WebDB.ContentIndexing.Search { }
namespace DM2WebDB.Recall { }
namespace DM2WebDB.SearchAndRecall.PluginManager { }
namespace DM2WebDB.dto { }
namespace DM2WebDB.DCubeCollection { }
namespace DM2WebDB.Encryption { }
namespace DM2WebDBDataContract { }
namespace DM2WebDBEntities.SearchAndRecall { }
