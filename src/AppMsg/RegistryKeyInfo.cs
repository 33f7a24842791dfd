/*
 * One registry key: name, value and type, all as strings.
 */
namespace AppMsg
{
    public class RegistryKeyInfo
    {
        public string keyName;
        public string value;
        public string type;
    }
}
