/*
 * Lets a converter subclass declare its accepted source and target MIME types and extensions, and
 * answers whether it handles a given pair.
 */
using System.Collections.Generic;

namespace Talmevio.Documents
{
    public abstract class DocumentConverter : DocumentBase, IConverter
    {
        public bool CanConvert(string sourceMimeTypeOrExtension, string targetMimeTypeOrExtension)
        {
            // Both sides must match, and each side may be a MIME type or an extension
            // independently, e.g. "application/pdf" as source with "txt" as target.
            return CanUse(sourceMimeTypeOrExtension, SourceMimeTypes, SourceExtensions)
                   && CanUse(targetMimeTypeOrExtension, TargetMimeTypes, TargetExtensions);
        }

        public abstract IEnumerable<string> SourceMimeTypes { get; }

        public abstract IEnumerable<string> SourceExtensions { get; }

        public abstract IEnumerable<string> TargetMimeTypes { get; }

        public abstract IEnumerable<string> TargetExtensions { get; }
    }
}
