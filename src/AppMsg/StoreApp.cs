/*
 * Holds one store application's id, name and two on/off settings, public and quick access.
 */
namespace AppMsg
{
    public class StoreApp
    {
        public int appId;
        public string appName;
        public bool isPublic;
        public bool quickAccess;
    }
}
