// Stand-in for the management server's search-engine templates table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbSETemplateHandler
    {
        public DataTable GetTemplatesWithIds(HashSet<int> templateIds)
        {
            DataTable t = WebDbStore.NewTable("TemplateId", typeof(int), "TemplateName", typeof(string), "TemplateXml", typeof(string));
            foreach (Dictionary<string, string> r in WebDbStore.Select("seTemplate").Where(r => templateIds.Contains(WebDbStore.Int(r, "TemplateId"))))
                t.Rows.Add(WebDbStore.Int(r, "TemplateId"), WebDbStore.Str(r, "TemplateName"), WebDbStore.Str(r, "TemplateXml"));
            return t;
        }
    }
}
