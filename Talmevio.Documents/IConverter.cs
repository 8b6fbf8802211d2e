namespace Talmevio.Documents
{
    /// <summary>
    /// A converter that tells whether it takes a source and target pair, each a MIME type or an
    /// extension.
    /// </summary>
    public interface IConverter
    {
        bool CanConvert(string sourceMimeTypeOrExtension, string targetMimeTypeOrExtension);
    }
}
