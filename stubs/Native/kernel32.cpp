// Stand-in for kernel32's WritePrivateProfileString (libkernel32.so, found for DllImport("kernel32")): sets
// key=value in the [section] of the INI file, adding the section or the key where missing; nonzero on success.
#include <cstring>
#include <fstream>
#include <string>
#include <vector>

extern "C" long WritePrivateProfileString(const char* section, const char* key, const char* value, const char* path)
{
    std::vector<std::string> lines;
    std::ifstream in(path);
    for (std::string line; std::getline(in, line);)
        lines.push_back(line);
    in.close();
    std::string head = std::string("[") + section + "]", entry = std::string(key) + "=" + value;
    size_t i = 0;
    while (i < lines.size() && lines[i] != head)
        i++;
    if (i == lines.size())
        lines.push_back(head);
    for (i++; i < lines.size() && (lines[i].empty() || lines[i][0] != '['); i++)
        if (lines[i].compare(0, strlen(key) + 1, std::string(key) + "=") == 0)
            break;
    if (i < lines.size() && lines[i].compare(0, strlen(key) + 1, std::string(key) + "=") == 0)
        lines[i] = entry;
    else
        lines.insert(lines.begin() + i, entry);
    std::ofstream out(path);
    for (const std::string& line : lines)
        out << line << "\n";
    return out.good() ? 1 : 0;
}
