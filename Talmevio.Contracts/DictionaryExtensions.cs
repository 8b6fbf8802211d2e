/*
 * Builds an object from string pairs, setting each property whose name exactly matches a key.
 */
using System.Collections.Generic;

namespace Talmevio.Contracts
{
    public static class DictionaryExtensions
    {
        public static T ToObject<T>(this IDictionary<string, string> source)
            where T : class, new()
        {
            var someObject = new T();
            var someObjectType = someObject.GetType();

            foreach (var item in source)
                someObjectType.GetProperty(item.Key)?.SetValue(someObject, item.Value, null);

            return someObject;
        }
    }
}
