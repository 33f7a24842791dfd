// Stand-in for the native indexing-metadata library (libcvDM2MRetrieveIndexingMetaData.so): MD5 hashing is computed;
// index lookups and the other analytics-node commands fail, as no media agent or node answers. Bringing up the
// analytics service configures this machine as the node: the folders its settings name (PathInfo, analyticsDataDir)
// are made, and it succeeds where they can be.
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <string>
#include <sys/stat.h>

static const uint32_t K[64] = {
    0xd76aa478, 0xe8c7b756, 0x242070db, 0xc1bdceee, 0xf57c0faf, 0x4787c62a, 0xa8304613, 0xfd469501,
    0x698098d8, 0x8b44f7af, 0xffff5bb1, 0x895cd7be, 0x6b901122, 0xfd987193, 0xa679438e, 0x49b40821,
    0xf61e2562, 0xc040b340, 0x265e5a51, 0xe9b6c7aa, 0xd62f105d, 0x02441453, 0xd8a1e681, 0xe7d3fbc8,
    0x21e1cde6, 0xc33707d6, 0xf4d50d87, 0x455a14ed, 0xa9e3e905, 0xfcefa3f8, 0x676f02d9, 0x8d2a4c8a,
    0xfffa3942, 0x8771f681, 0x6d9d6122, 0xfde5380c, 0xa4beea44, 0x4bdecfa9, 0xf6bb4b60, 0xbebfbc70,
    0x289b7ec6, 0xeaa127fa, 0xd4ef3085, 0x04881d05, 0xd9d4d039, 0xe6db99e5, 0x1fa27cf8, 0xc4ac5665,
    0xf4292244, 0x432aff97, 0xab9423a7, 0xfc93a039, 0x655b59c3, 0x8f0ccc92, 0xffeff47d, 0x85845dd1,
    0x6fa87e4f, 0xfe2ce6e0, 0xa3014314, 0x4e0811a1, 0xf7537e82, 0xbd3af235, 0x2ad7d2bb, 0xeb86d391};
static const int R[16] = {7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21};

static void Md5(const unsigned char* data, size_t length, unsigned char digest[16])
{
    uint32_t h[4] = {0x67452301, 0xefcdab89, 0x98badcfe, 0x10325476};
    size_t padded = ((length + 8) / 64 + 1) * 64;
    unsigned char* msg = (unsigned char*)calloc(padded, 1);
    memcpy(msg, data, length);
    msg[length] = 0x80;
    uint64_t bits = (uint64_t)length * 8;
    for (int i = 0; i < 8; i++)
        msg[padded - 8 + i] = (unsigned char)(bits >> (8 * i));
    for (size_t off = 0; off < padded; off += 64)
    {
        uint32_t w[16];
        for (int i = 0; i < 16; i++)
            w[i] = msg[off + 4 * i] | (msg[off + 4 * i + 1] << 8) | (msg[off + 4 * i + 2] << 16) | ((uint32_t)msg[off + 4 * i + 3] << 24);
        uint32_t a = h[0], b = h[1], c = h[2], d = h[3];
        for (int i = 0; i < 64; i++)
        {
            uint32_t f;
            int g;
            if (i < 16) { f = (b & c) | (~b & d); g = i; }
            else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
            else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
            else { f = c ^ (b | ~d); g = (7 * i) % 16; }
            uint32_t t = d;
            d = c;
            c = b;
            uint32_t x = a + f + K[i] + w[g];
            int s = R[(i / 16) * 4 + i % 4];
            b = b + ((x << s) | (x >> (32 - s)));
            a = t;
        }
        h[0] += a; h[1] += b; h[2] += c; h[3] += d;
    }
    free(msg);
    for (int i = 0; i < 16; i++)
        digest[i] = (unsigned char)(h[i / 4] >> (8 * (i % 4)));
}

// Returns FALSE as a 4-byte BOOL, which is how the managed side marshals bool.
static int Fail(int* returnCode, int code)
{
    *returnCode = code;
    return 0;
}

static void Message(char* buffer, unsigned int size, const char* text)
{
    if (buffer != nullptr && size > 0)
        snprintf(buffer, size, "%s", text);
}

// The hex MD5 of the UTF-8 text, into a buffer of at least 33 characters; 0 on success.
extern "C" int CVCIMDHash(const char* input, char* hash)
{
    if (input == nullptr || hash == nullptr)
        return 1;
    unsigned char digest[16];
    Md5((const unsigned char*)input, strlen(input), digest);
    for (int i = 0; i < 16; i++)
        sprintf(hash + 2 * i, "%02x", digest[i]);
    return 0;
}

extern "C" void* createManagedCVAnalyticsOperation() { return malloc(1); }
extern "C" void deleteManagedCVAnalyticsOperation(void* handle) { free(handle); }
extern "C" int BringDownCloudAnalyticsService(void*, int, int, int* returnCode) { return Fail(returnCode, 1); }
extern "C" int BringUpCloudAnalyticsService(void*, int, int, int* returnCode, const char* inputXml)
{
    std::string xml(inputXml != nullptr ? inputXml : "");
    for (const char* key : {"<keyName>PathInfo</keyName>", "<keyName>analyticsDataDir</keyName>"})
        for (size_t at = xml.find(key); at != std::string::npos; at = xml.find(key, at + 1))
        {
            size_t from = xml.find("<value>", at) + 7, to = xml.find("</value>", from);
            std::string path = xml.substr(from, to - from);
            for (size_t slash = path.find('/', 1); slash != std::string::npos; slash = path.find('/', slash + 1))
                mkdir(path.substr(0, slash).c_str(), 0755);
            struct stat info;
            if (mkdir(path.c_str(), 0755) != 0 && (stat(path.c_str(), &info) != 0 || !S_ISDIR(info.st_mode)))
                return Fail(returnCode, 1);
        }
    *returnCode = 0;
    return 1;
}

extern "C" int StartIndexAutoscaleJob(void*, long long, long long, unsigned long long* jobId, int* errorCode, char* errorMessage, unsigned int size)
{
    *jobId = 0;
    Message(errorMessage, size, "No index server node is reachable");
    return Fail(errorCode, 1);
}

extern "C" int SendRemoteMessage(void*, int, int, int* returnCode, const char*, char* outputXml, unsigned int size)
{
    Message(outputXml, size, "");
    return Fail(returnCode, 1);
}

extern "C" void* createMangdFetchIndexInfoWrap() { return malloc(1); }
extern "C" void deleteMangdFetchIndexInfoWrap(void* handle) { free(handle); }

extern "C" int LookUpV2IndexByGUID(void*, const char*, const char*, int, unsigned int, unsigned int, unsigned int* archFileId, unsigned long long* archFileOffset, char* errStr, unsigned int size)
{
    *archFileId = 0;
    *archFileOffset = 0;
    Message(errStr, size, "No media agent index is reachable");
    return 1;
}
