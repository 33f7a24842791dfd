// Namespaces that, for now, only first-commit files kept out of the build declare (BackEnd.csproj's
// Remove list), so that the files importing them compile meanwhile. Regenerated with the Remove list.
namespace DM2WebUI { }
namespace com.pelvevel.biz.container.factory { }
namespace com.pelvevel.biz.container.type { }
namespace com.pelvevel.biz.jobStatus { }
namespace com.pelvevel.biz.legalhold { }
namespace com.pelvevel.biz.query { }
namespace com.pelvevel.biz.reviewSet { }
namespace com.pelvevel.biz.sea.cctags { }
namespace com.pelvevel.biz.userComment { }
namespace com.pelvevel.biz.webanalytics { }
