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
            var array = assemblyQualifiedName.Split(',').Select(t => t.Trim()).ToArray();

            if (array.Length == 1)
            {
                var preparedNameArray = array[0].Split('.').ToArray();

                // Tries each dotted prefix of the name as an assembly name, shortest first, both
                // bare and with a "Talmevio." prefix.
                for (int i = 1; i < preparedNameArray.Length; i++)
                {
                    var foundType = Type.GetType(array[0] + ", " + string.Join(".", preparedNameArray.Take(i)));
                    if (foundType != null)
                    {
                        return foundType;
                    }

                    foundType = Type.GetType(array[0] + ", Talmevio." + string.Join(".", preparedNameArray.Take(i)));
                    if (foundType != null)
                    {
                        return foundType;
                    }
                }

                return null;
            }

            var nameSpace = array[0];
            var assemblyName = array[1];
            // Toggles the "Talmevio.Gryphon." prefix: "Talmevio." is removed if present, leaving
            // "Gryphon." plus the rest, otherwise the full prefix is added.
            var fullyQualified = assemblyName.StartsWith("Talmevio.Gryphon.")
                ? assemblyName.Substring("Talmevio.".Length)
                : "Talmevio.Gryphon." + assemblyName;

            return Type.GetType(nameSpace + ", " + assemblyName) ?? Type.GetType(nameSpace + ", " + fullyQualified);
        }
    }
}
