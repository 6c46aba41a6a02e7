/*
 * Converts between .NET types and the assembly and type name strings used in type metadata;
 * BindToType is the reverse of BindToName.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    public interface ISerializationBinder
    {
        Type BindToType(string assemblyName, string typeName);

        void BindToName(Type serializedType, out string assemblyName, out string typeName);
    }
}
