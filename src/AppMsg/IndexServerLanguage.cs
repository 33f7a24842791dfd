/*
 * Language enum; English, the only member, is 0.
 */
namespace AppMsg
{
    public enum IndexServerLanguage
    {
        English
    }
}
