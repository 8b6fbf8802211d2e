/*
 * Picks converters from an injected array by requested type and by whether they accept a given
 * source and target, each given as a MIME type or extension.
 */
using System.Linq;

namespace Talmevio.Documents
{
    public class ConverterFactory
    {
        private readonly IConverter[] _converters;

        public ConverterFactory(IConverter[] converters)
        {
            _converters = converters;
        }
        
        /// <summary>
        /// Searches in array order and returns the first match, or the default of T (null for class
        /// types) when no converter of type T accepts the pair.
        /// </summary>
        public T GetConverter<T>(string sourceMimeTypeOrExtension, string targetMimeTypeOrExtension)
            where T : IConverter
        {
            return _converters.OfType<T>().FirstOrDefault(c => c.CanConvert(sourceMimeTypeOrExtension, targetMimeTypeOrExtension));
        }
        
        public bool CanConvert<T>(string sourceMimeTypeOrExtension, string targetMimeTypeOrExtension)
            where T : IConverter
        {
            return _converters.OfType<T>().Any(c => c.CanConvert(sourceMimeTypeOrExtension, targetMimeTypeOrExtension));
        }
    }

    /// <summary>
    /// Its check always returns false, so neither factory method ever selects it.
    /// </summary>
    public class NullConverter : IConverter
    {
        public bool CanConvert(string sourceMimeTypeOrExtension, string targetMimeTypeOrExtension)
        {
            return false;
        }
    }
}
