using System;
using System.Linq;

namespace Talmevio.Abstractions
{
    public class SystemTypes
    {
        /// <summary>
        /// Returns null for blank input or when no lookup finds the type.
        /// </summary>
        public static Type InferType(string assemblyQualifiedName)
        {
            if (string.IsNullOrWhiteSpace(assemblyQualifiedName))
            {
                return null;
            }

            var type = Type.GetType(assemblyQualifiedName);
            if (type != null)
            {
                return type;
            }

            // Calling-assembly lookup uses the full string as a type name, so only plain type
            // names match here.
            type = System.Reflection.Assembly.GetCallingAssembly().GetType(assemblyQualifiedName);
            if (type != null)
            {
                return type;
            }

            // Comma parts are trimmed; only the first two are used further on.
            var parts = assemblyQualifiedName.Split(',').Select(t => t.Trim()).ToArray();

            if (parts.Length == 1)
            {
                var typeNameParts = parts[0].Split('.');

                // Tries each dotted prefix of the name as an assembly name, shortest first, both
                // bare and with a "Talmevio." prefix.
                for (int i = 1; i < typeNameParts.Length; i++)
                {
                    var foundType = Type.GetType(parts[0] + ", " + string.Join(".", typeNameParts.Take(i)));
                    if (foundType != null)
                    {
                        return foundType;
                    }

                    foundType = Type.GetType(parts[0] + ", Talmevio." + string.Join(".", typeNameParts.Take(i)));
                    if (foundType != null)
                    {
                        return foundType;
                    }
                }

                return null;
            }

            var typeName = parts[0];
            var assemblyName = parts[1];
            // Toggles the "Talmevio.Gryphon." prefix: "Talmevio." is removed if present, leaving
            // "Gryphon." plus the rest, otherwise the full prefix is added.
            var alternateAssemblyName = assemblyName.StartsWith("Talmevio.Gryphon.")
                ? assemblyName.Substring("Talmevio.".Length)
                : "Talmevio.Gryphon." + assemblyName;

            return Type.GetType(typeName + ", " + assemblyName) ?? Type.GetType(typeName + ", " + alternateAssemblyName);
        }
    }
}
