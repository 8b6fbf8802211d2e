/*
 * Lets a parser subclass supply its accepted MIME types and extensions, and reports through the
 * shared matching whether an input can be parsed.
 */
using System.Collections.Generic;

namespace Talmevio.Documents
{
    public abstract class DocumentParser : DocumentBase
    {
        public bool CanParse(string mimeTypeOrExtension)
        {
            return CanUse(mimeTypeOrExtension, MimeTypes, Extensions);
        }

        public abstract IEnumerable<string> MimeTypes { get; }

        public abstract IEnumerable<string> Extensions { get; }
    }
}
