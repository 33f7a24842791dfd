/*
 * Gives the text an enum member stands for, found by reflection on the member's field. The
 * extension form starts from an enum value, and the other from a type and a member name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public static class UtilClass
    {
        public static string GetStringValue(this Enum value)
        {
            // ToString gives the member name for a defined value; a flags combination or undefined
            // number gives other text, which matches no field and comes back unchanged.
            return GetStringValue(value.GetType(), value.ToString());
        }

        /// <summary>
        /// The text an enum member stands for: its XmlEnum name, else its Description, else the member name.
        /// </summary>
        public static string GetStringValue(Type enumType, string memberName)
        {
            FieldInfo field = enumType.GetField(memberName, BindingFlags.Public | BindingFlags.Static);
            // Any name that is not a public static field of the type is returned as given.
            if (field == null)
            {
                return memberName;
            }
            XmlEnumAttribute xmlEnum = field.GetCustomAttribute<XmlEnumAttribute>();
            if (xmlEnum != null && !string.IsNullOrEmpty(xmlEnum.Name))
            {
                return xmlEnum.Name;
            }
            DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : memberName;
        }
    }
}
