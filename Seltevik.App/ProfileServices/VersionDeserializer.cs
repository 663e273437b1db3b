/*
 * A binder that maps stored type names from the old namespace prefix to the new one, and falls
 * back to the stored name unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Seltevik.App.ProfileServices
{
    // reads binary files written before a type moved to another namespace
    public class VersionDeserializer : SerializationBinder
    {
        private readonly string _oldNamespace;
        private readonly string _newNamespace;

        public VersionDeserializer(string oldNamespace, string newNamespace)
        {
            _oldNamespace = oldNamespace;
            _newNamespace = newNamespace;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Replace rewrites every occurrence, including generic arguments. GetType returns null
            // when the type is not found, which triggers the fallback.
            return Type.GetType($"{typeName.Replace(_oldNamespace + ".", _newNamespace + ".")}, {assemblyName}")
                ?? Type.GetType($"{typeName}, {assemblyName}");
        }
    }
}
