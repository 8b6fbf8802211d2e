namespace Client.Mobile.Ui
{
    /// <summary>
    /// Glyphs of the Gryphon icon font (resource key TALMEVIOGryphonFont). The font art is not
    /// shipped, so each glyph is a distinct private-use character.
    /// </summary>
    public static class GIcon
    {
        public const string Check = "\ue900";
        public const string Trash = "\ue901";
        public const string Printer = "\ue902";
        public const string PullPrinter = "\ue903";
        public const string JobPrintAndKeep = "\ue904";
        public const string File = "\ue905";
        public const string FilePdf = "\ue906";
        public const string FileImage = "\ue907";
        public const string FileText = "\ue908";
    }
}
