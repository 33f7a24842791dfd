// Stand-in for the reporting library's workflow input (CVCommon.CVReportingLib.WFInput): the validation and archive properties an archive workflow is given, written as XML.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CVCommon.CVReportingLib
{
    public class WFInput
    {
        public string encryptedPassword;
        public string opType;
        public ValidationProps validationProps = new ValidationProps();
        public ArchiveProps archiveProps = new ArchiveProps();

        public class TriggerSettings
        {
            public string mode;
            public string after;
            public string before;
        }

        public class ValidationProps
        {
            public TriggerSettings triggerSettings = new TriggerSettings();
            public string targetDomainTenant;

            public string ToXmlString(string xmlNamespace)
            {
                XNamespace ns = xmlNamespace ?? string.Empty;
                return new XElement(ns + "validationProps",
                    new XElement(ns + "triggerSettings", Attributes(("mode", triggerSettings.mode), ("after", triggerSettings.after), ("before", triggerSettings.before))),
                    targetDomainTenant == null ? null : new XElement(ns + "targetDomainTenant", targetDomainTenant)).ToString(SaveOptions.DisableFormatting);
            }
        }

        public class PropertyList
        {
            public Dictionary<string, string> custProps = new Dictionary<string, string>();
        }

        public class ArchiveProps
        {
            public PropertyList propertyList = new PropertyList();

            public string ToXmlString(string xmlNamespace)
            {
                XNamespace ns = xmlNamespace ?? string.Empty;
                return new XElement(ns + "archiveProps", new XElement(ns + "propertyList",
                    propertyList.custProps.Select(p => new XElement(ns + "custProps", Attributes(("name", p.Key), ("value", p.Value)))))).ToString(SaveOptions.DisableFormatting);
            }
        }

        private static IEnumerable<XAttribute> Attributes(params (string Name, string Value)[] pairs)
        {
            return pairs.Where(p => p.Value != null).Select(p => new XAttribute(p.Name, p.Value));
        }
    }
}
