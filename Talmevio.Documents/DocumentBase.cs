/*
 * Matches a MIME type or extension, ignoring case, against given lists of accepted MIME types and
 * extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmevio.Documents
{
    public abstract class DocumentBase
    {
        public static bool CanUse(string mimeTypeOrExtension, IEnumerable<string> mimeTypes, IEnumerable<string> extensions)
        {
            // All leading dots are removed, so ".PDF" and "..pdf" both match the extension "pdf";
            // MIME types are compared untrimmed.
            string extension = mimeTypeOrExtension.TrimStart(new char[] { '.' });

            return mimeTypes.Any(m => mimeTypeOrExtension.Equals(m, StringComparison.InvariantCultureIgnoreCase))
                   || extensions.Any(e => extension.Equals(e, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
