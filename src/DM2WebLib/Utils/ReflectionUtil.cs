/*
 * Reflection and platform helpers: reading embedded resource text, creating an instance from its
 * full type name, and invoking a public method by name. Resource and type lookups start from the
 * assembly of a given type.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DM2WebLib.Utils
{
    public static class ReflectionUtil
    {
        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>Reads an embedded resource of the assembly that holds the given type.</summary>
        public static string GetFromResources(string resourceName, Type assemblyType)
        {
            using (Stream stream = assemblyType.Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("Resource not found: " + resourceName);
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>Creates the class by full name, looked up first in the assembly of the given type.</summary>
        public static object CreateClassInstance(string classFullName, object[] args, Type assemblyType)
        {
            // Type.GetType with throwOnError set throws when neither lookup finds the name,
            // instead of returning null.
            Type type = assemblyType.Assembly.GetType(classFullName) ?? Type.GetType(classFullName, true);
            return Activator.CreateInstance(type, args);
        }

        public static object InvokeMethod(object instance, string methodName, object[] args)
        {
            // GetMethod by name alone finds only public methods, and it throws
            // AmbiguousMatchException when the name is overloaded.
            MethodInfo method = instance.GetType().GetMethod(methodName);
            if (method == null)
                throw new MissingMethodException(instance.GetType().FullName, methodName);
            return method.Invoke(instance, args);
        }
    }
}
