/*
 * Serialization binder that resolves each type by joining the type and assembly names and passing
 * the result to TypeHelpers.GetType.
 */
using System;
using Butler.Project;
using System.Runtime.Serialization;

namespace Ets.Plugin.Helper
{
    public class FormatterBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return TypeHelpers.GetType(String.Format("{0}, {1}", typeName, assemblyName), false, false); 
        }
    }
}
