using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmevio.Contracts
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the selected flags for an enum with flags.
        /// Example:
        /// var flags = ContentFlags.Abstract | ContentFlags.Work;
        /// var selected = new List(flags.GetFlags<ContentFlags);
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this Enum input)
            where T : struct
        {
            // Ensure that you really receive an enum
            if (!typeof(T).IsEnum)
                throw new NotSupportedException();

            // Goes through the set of flags in T, and casts them, to return you the selected flags.
            return Enum.GetValues(typeof(T))
                .OfType<T>()
                .Cast<Enum>()
                .Where(input.HasFlag)
                .Cast<T>();
        }
    }
}
