// Stand-in for the management server's report database layer (stored procedures answered from the stand-in's tables).
namespace DM2WebDB.WebReports
{
    public static class DBLayer
    {
        /// <summary>The e-discovery tasks the request names (its taskId, else its userId's; of those, the ones with its prop's value where it names one).</summary>
        private static string ProfileTasks(object[] arguments)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(arguments[0] as string ?? WebDbStore.ToXml(arguments[0]));
            int taskId, userId;
            int.TryParse(DM2WebDB.CommServ.XMLHandler.First(req, "taskId"), out taskId);
            int.TryParse(DM2WebDB.CommServ.XMLHandler.First(req, "userId"), out userId);
            System.Xml.Linq.XElement tasks = System.Xml.Linq.XElement.Parse(DM2WebDB.sea.dbEdiscovery.ProfileTasks(taskId, userId));
            System.Xml.Linq.XElement prop = req.Element("prop");
            if (prop != null)
                System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(tasks.Descendants(), t => t.Element("taskInfo") != null && !System.Linq.Enumerable.Any(t.Descendants("ProfileTaskProp"),
                    p => (string)p.Element("attrName") == (string)prop.Element("attrName") && (string)p.Element("attrVal") == (string)prop.Element("attrVal")))).ForEach(t => t.Remove());
            return tasks.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        public static class CommServ
        {
            /// <summary>Stores the request; answers the stored e-discovery tasks for the profile procedure, else the last result stored for the procedure (spResult rows: procedure, xml).</summary>
            public static T GetMsgObjectFromStoredProc<T>(string storedProcedure, params object[] arguments) where T : new()
            {
                WebDbStore.Insert("spRequest", "procedure", storedProcedure, "xml", string.Join("", System.Linq.Enumerable.Select(arguments, a => a as string ?? WebDbStore.ToXml(a))));
                string xml = storedProcedure == "wr_GetCommCellProfileData" ? ProfileTasks(arguments)
                    : System.Linq.Enumerable.LastOrDefault(System.Linq.Enumerable.Select(WebDbStore.Select("spResult", "procedure", storedProcedure), r => WebDbStore.Str(r, "xml")));
                if (xml == null)
                    return default(T);
                T result = new T();
                DbHelper.CopyFrom(xml, result);
                return result;
            }
        }
    }
}
