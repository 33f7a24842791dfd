// Message namespaces that first-commit files import without using a name from them.
namespace AppMgrMsg { }
namespace AppMsgCore { }
namespace AppMsgbase { }
namespace CommonClientMsg { }
namespace CvCommMsg { }
namespace CVAppMsgConstants { }
namespace CvMsgIndexingCore.v11_0 { }
namespace CVRecall.Message.RecallServiceMsg { }
namespace CVXmlManagedMsg.CDrBackupManagementMsg { }
namespace CVXmlManagedMsg.cvd_generated.com.pelvevel.clienteventruleagent { }
namespace databrowseMsgBase { }
namespace DMCVMsgMgmt { }
namespace SpecialStoragesMsg { }
namespace WebReportMsgCM { }
