// Stand-in for the management server's report database layer: a stored procedure's request is stored, and its
// answer is the last result stored for that procedure (spResult rows: procedure, xml), read as the message asked for.
namespace DM2WebDB.WebReports
{
    public static class DBLayer
    {
        public static class CommServ
        {
            public static T GetMsgObjectFromStoredProc<T>(string storedProcedure, params object[] arguments) where T : new()
            {
                WebDbStore.Insert("spRequest", "procedure", storedProcedure, "xml", string.Join("", System.Linq.Enumerable.Select(arguments, a => a as string ?? WebDbStore.ToXml(a))));
                string xml = System.Linq.Enumerable.LastOrDefault(System.Linq.Enumerable.Select(WebDbStore.Select("spResult", "procedure", storedProcedure), r => WebDbStore.Str(r, "xml")));
                if (xml == null)
                    return default(T);
                T result = new T();
                DbHelper.CopyFrom(xml, result);
                return result;
            }
        }
    }
}
