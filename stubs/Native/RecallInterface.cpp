// Stand-in for the native recall interface (RecallInterface.dll): the item the source path "<ver>:<ccn>:0:<afid>:<afof>" names is the
// file <afid>_<afof> of the archive folder (environment ArchiveFolder, set by the start); it is copied to the destination (a folder
// or a file). Build as libRecallInterface.dll.so.
#include <cstdio>
#include <cstdlib>
#include <filesystem>
#include <string>

// Returns 1 on success as the managed caller expects; else 0, with the reason in failureReason (the caller's 2048-character buffer).
extern "C" int RecallInterface_Retrieve(const char* evMgrCClient, const char* userGuid, const char* sourcePath, const char* destinationPath,
    int commCellId, int appType, const char* originalPathOrFileGuid, int isGuid, const char* appGuid, int appId, const char* clientName,
    char* failureReason, int skipIndexLookup, int recallReqOptions)
{
    namespace fs = std::filesystem;
    std::string source = sourcePath == nullptr ? "" : sourcePath;
    size_t offset = source.rfind(':'), file = source.rfind(':', offset - 1);
    const char* folder = getenv("ArchiveFolder");
    std::error_code error;
    if (offset != std::string::npos && file != std::string::npos && folder != nullptr && destinationPath != nullptr)
    {
        fs::path item = fs::path(folder) / (source.substr(file + 1, offset - file - 1) + "_" + source.substr(offset + 1)), destination = destinationPath;
        if (fs::is_directory(destination))
            destination /= item.filename();
        if (fs::is_regular_file(item) && fs::copy_file(item, destination, fs::copy_options::overwrite_existing, error))
            return 1;
    }
    snprintf(failureReason, 2048, "The archive holds no item [%s] to copy to [%s]", source.c_str(), destinationPath == nullptr ? "" : destinationPath);
    return 0;
}
