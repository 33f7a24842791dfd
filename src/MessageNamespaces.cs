// Message namespaces that first-commit files import without using a name from them.
namespace AppMgrMsg { }
namespace AppMsgbase { }
namespace AppMsgCore { }
namespace CommonClientMsg { }
namespace ContentStoreCVMsgUtils { }
namespace CVAppMsgConstants { }
namespace CvCommMsg { }
namespace CvMsgIndexingCore.v11_0 { }
namespace CVRecall.Message.RecallServiceMsg { }
namespace CVXmlManagedMsg.CDrBackupManagementMsg { }
namespace CVXmlManagedMsg.cvd_generated.com.pelvevel.clienteventruleagent { }
namespace CvXmlManagedMsgMgr { }
namespace databrowseMsgBase { }
namespace DMCVMsgMgmt { }
namespace SpecialStoragesMsg { }
namespace WebReportMsgCM { }
