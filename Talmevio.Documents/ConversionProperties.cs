/*
 * Holds a source and a target MIME type as settable strings.
 */
namespace Talmevio.Documents
{
    public class ConversionProperties
    {
        public string SourceMimeType { get; set; }

        public string TargetMimeType { get; set; }
    }
}
