using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Octopus.Utilities
{
    /// <summary>
    /// Lets BinaryFormatter read only what Octopus's own stored data is made of: the types of this assembly in one
    /// namespace, primitives, string, decimal, Guid, object, and arrays and System.Collections.Generic collections of
    /// them. Any other type in the stream throws SerializationException.
    /// </summary>
    internal sealed class NamespaceBinder : SerializationBinder
    {
        private readonly string allowedNamespace;

        public NamespaceBinder(string allowedNamespace)
        {
            this.allowedNamespace = allowedNamespace;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            System.Reflection.Assembly own = typeof(NamespaceBinder).Assembly;
            Type type;
            if (new System.Reflection.AssemblyName(assemblyName).Name == own.GetName().Name)
                type = own.GetType(typeName, false);
            else
                type = Type.GetType(typeName + ", " + assemblyName, false);

            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type not allowed: " + typeName);
            return type;
        }

        private bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType)
                return type.GetGenericTypeDefinition().Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsAllowed);
            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(object))
                return true;
            return type.Assembly == typeof(NamespaceBinder).Assembly && type.Namespace == allowedNamespace && !typeof(Delegate).IsAssignableFrom(type);
        }
    }
}
