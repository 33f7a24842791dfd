using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DM2WebLib.Utils
{
    public static class EnumExtension
    {
        public static IEnumerable<T> GetValues<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>The text of the value's Description attribute, else the value's name.</summary>
        public static string Description(this Enum value)
        {
            DescriptionAttribute attribute = value.GetCustomAttributes<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>The attribute of type T on the enum value's field, or null.</summary>
        public static T GetCustomAttributes<T>(this Enum value) where T : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttribute<T>(false);
        }
    }
}
