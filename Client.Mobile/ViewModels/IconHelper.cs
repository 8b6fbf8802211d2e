using System.Collections.Generic;
using Client.Mobile.Ui;
using Talmevio.Contracts;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels
{
    /// <summary>
    /// Picks the Gryphon glyphs and colours for printers and print jobs.
    /// </summary>
    public static class IconHelper
    {
        private static readonly Dictionary<string, string> IconsByExtension = new Dictionary<string, string>
        {
            { ".pdf", GIcon.FilePdf },
            { ".png", GIcon.FileImage },
            { ".jpg", GIcon.FileImage },
            { ".jpeg", GIcon.FileImage },
            { ".gif", GIcon.FileImage },
            { ".bmp", GIcon.FileImage },
            { ".tif", GIcon.FileImage },
            { ".tiff", GIcon.FileImage },
            { ".txt", GIcon.FileText },
            { ".rtf", GIcon.FileText },
            { ".doc", GIcon.FileText },
            { ".docx", GIcon.FileText },
            { ".xls", GIcon.FileText },
            { ".xlsx", GIcon.FileText },
            { ".ppt", GIcon.FileText },
            { ".pptx", GIcon.FileText },
            { ".odt", GIcon.FileText },
        };

        private static readonly Dictionary<string, Color> ColorsByIcon = new Dictionary<string, Color>
        {
            { GIcon.FilePdf, Color.FromHex("#E53935") },
            { GIcon.FileImage, Color.FromHex("#43A047") },
            { GIcon.FileText, Color.FromHex(Theme.HexBlue) },
        };

        /// <summary>
        /// Direct printers get the printer glyph; pull and pool printers the pull printer glyph.
        /// </summary>
        public static string GetIcon(Printer printer)
        {
            return printer?.Type == PrinterType.Direct ? GIcon.Printer : GIcon.PullPrinter;
        }

        /// <summary>
        /// The glyph for the kind of file the job name's extension names; a name that is null, has
        /// no extension or an unknown one gives the generic file glyph.
        /// </summary>
        public static string GetIconFromJobName(string jobName)
        {
            // Read by hand rather than with Path.GetExtension, which may reject characters that are
            // not allowed in paths but can be in a job's name.
            var name = jobName?.Trim();
            var dot = name?.LastIndexOf('.') ?? -1;
            if (dot < 0 || name.IndexOfAny(new[] { '/', '\\' }, dot) >= 0)
            {
                return GIcon.File;
            }
            var extension = name.Substring(dot).ToLowerInvariant();
            return IconsByExtension.TryGetValue(extension, out var icon) ? icon : GIcon.File;
        }

        /// <summary>
        /// The colour of a job glyph; the generic file glyph and any other glyph are dark gray.
        /// </summary>
        public static Color GetJobIconColor(string icon)
        {
            return icon != null && ColorsByIcon.TryGetValue(icon, out var color) ? color : Color.FromHex(Theme.HexDarkGray);
        }
    }
}
