// Stand-in for the native report engine (CVReportEngine, not on this machine; a renderer is not
// rebuilt): it renders no report and answers each request with a note naming the request type, the
// user and the size of the request it was given. Built by BackEnd.csproj as libCVReportEngine.dll.so.
#include <cstdio>
#include <cstdlib>
#include <cstring>

extern "C" void OpenReport(const char* request, char** response, int* length, int userId, int requestType)
{
    const char* format = "<ReportEngineResponse requestType=\"%d\" userId=\"%d\" requestLength=\"%zu\" rendered=\"false\" />";
    size_t requestLength = request == nullptr ? 0 : strlen(request);
    int n = snprintf(nullptr, 0, format, requestType, userId, requestLength);
    *response = (char*)malloc(n + 1);
    snprintf(*response, n + 1, format, requestType, userId, requestLength);
    *length = n;
}

extern "C" void CloseReport(char* handle)
{
    free(handle);
}
