// Stand-in for the Butler.Project TypeHelpers used by FormatterBinder: resolves assembly-qualified type names, ignoring assembly versions.
using System;
using System.IO;
using System.Reflection;

namespace Butler.Project
{
    public static class TypeHelpers
    {
        public static Type GetType(string typeName, bool throwOnError, bool ignoreCase)
        {
            try
            {
                Type type = Type.GetType(typeName, false, ignoreCase);
                if (type != null) return type;
            }
            catch (FileLoadException)
            {
            }
            // Every assembly name in the string, also those of generic arguments, goes through FindAssembly.
            return Type.GetType(typeName, FindAssembly, null, throwOnError, ignoreCase);
        }

        private static Assembly FindAssembly(AssemblyName name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase)) return assembly;
            }
            return null;
        }
    }
}
