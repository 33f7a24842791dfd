// Stand-in for the native recall interface (RecallInterface.dll): a recall asks a media agent (another machine, not reachable here), so it fails with the reason. Build as libRecallInterface.dll.so.
#include <cstdio>

// Returns 1 on success as the managed caller expects; here always 0, with the reason in failureReason (the caller's 2048-character buffer).
extern "C" int RecallInterface_Retrieve(const char* evMgrCClient, const char* userGuid, const char* sourcePath, const char* destinationPath,
    int commCellId, int appType, const char* originalPathOrFileGuid, int isGuid, const char* appGuid, int appId, const char* clientName,
    char* failureReason, int skipIndexLookup, int recallReqOptions)
{
    snprintf(failureReason, 2048, "No media agent is reachable to recall [%s] for [%s]", sourcePath == nullptr ? "" : sourcePath, evMgrCClient == nullptr ? "" : evMgrCClient);
    return 0;
}
