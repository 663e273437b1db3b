/*
 * Restricts which types Json.NET may create when it reads a profile. Each name the default binder
 * resolves is checked here, and a type that is not allowed stops the read with a
 * JsonSerializationException.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seltevik.App.ProfileServices
{
    // binds only the types a profile file holds: the program's own, and the framework's values and collections of them
    public class ProfileSerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsPermittedType(type))
                throw new JsonSerializationException($"Type '{typeName}' is not permitted in a profile.");
            return type;
        }

        private static bool IsPermittedType(Type type)
        {
            // Arrays are judged by their element type, so string[] passes.
            if (type.IsArray)
                return IsPermittedType(type.GetElementType());
            // Generic arguments are checked before anything else, so even a collection type is
            // rejected when one of its arguments is not allowed.
            if (type.IsGenericType && !type.GetGenericArguments().All(IsPermittedType))
                return false;
            if (type.Assembly.GetName().Name.StartsWith("Seltevik."))
                return true;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                return true;
            // Allows framework value types such as DateTime, Guid or decimal.
            if (type.Namespace == "System" && type.IsValueType)
                return true;
            return type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel";
        }
    }
}
