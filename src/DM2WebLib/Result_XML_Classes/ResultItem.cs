/*
 * Reads a stored result item back from its XML text. ParseXML parses the root element, then fills
 * the numeric fields through Number and the text fields through Value. Both find a direct child
 * through Child, which matches the local name without regard to case. An appSpecific child becomes
 * an AppTypeSpecific, stored in nodes under its type's full name. Child and Value are internal, so
 * EMail uses them on its own element.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DM2WebDB;

namespace DM2WebLib.Result_XML_Classes
{
    /// <summary>A result item read back from its stored XML (the elements of a GResultItem).</summary>
    public class ResultItem : dmResultBase
    {
        public string ResultItemID;
        public int Attribute;
        public string Comments;
        public int CommCellNo;
        public int AppType;
        public int AppId;
        public long AFileId;
        public long AFileOffset;
        public string FileName;
        public string FilePath;
        public double SizeinKB;

        /// <summary>False when the text is not XML; elements that are missing leave their field at its default.</summary>
        public bool ParseXML(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (XmlException)
            {
                // Returns before any field is assigned, so text that is not XML leaves the object
                // unchanged.
                return false;
            }
            // Number gives 0 for an element that is missing or not numeric, and the cast
            // truncates: "12.9" becomes 12.
            CommCellNo = (int)Number(root, "commcellNo");
            AppType = (int)Number(root, "appType");
            AppId = (int)Number(root, "appId");
            AFileId = (long)Number(root, "aFileId");
            AFileOffset = (long)Number(root, "aFileOffset");
            SizeinKB = Number(root, "sizeKB");
            FileName = Value(root, "fileName");
            FilePath = Value(root, "filePath");
            XElement appSpecific = Child(root, "appSpecific");
            if (appSpecific != null)
            {
                nodes[typeof(AppTypeSpecific).ToString()] = new AppTypeSpecific(appSpecific);
            }
            return true;
        }

        internal static XElement Child(XElement parent, string name)
        {
            // Only direct children are searched, and the first match in document order wins.
            return parent.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static string Value(XElement parent, string name)
        {
            XElement child = Child(parent, name);
            return child == null ? null : child.Value;
        }

        private static double Number(XElement parent, string name)
        {
            double number;
            // Invariant culture, so "1.5" reads as 1.5 whatever the thread's culture is.
            return double.TryParse(Value(parent, name), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }
}
