// Stand-in for the management server's application-manager stored procedures.
using System.Linq;
using System.Reflection;

namespace DM2WebDB
{
    public static class DbHelper
    {
        /// <summary>Stores the request under its message id and fills the response from the last result stored for that id (spResult rows: messageId, xml).</summary>
        public static void ExecuteAppMgrSP(int messageId, object request, object response)
        {
            WebDbStore.Insert("spRequest", "messageId", messageId, "xml", WebDbStore.ToXml(request));
            string xml = WebDbStore.Select("spResult", "messageId", messageId).Select(r => WebDbStore.Str(r, "xml")).LastOrDefault();
            if (xml != null)
                CopyFrom(xml, response);
        }

        /// <summary>Reads the XML as the target's type and copies the fields it set into the target.</summary>
        internal static void CopyFrom(string xml, object target)
        {
            object read;
            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
                read = new System.Xml.Serialization.XmlSerializer(target.GetType()).Deserialize(reader);
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (field.GetValue(read) != null)
                    field.SetValue(target, field.GetValue(read));
        }
    }
}
