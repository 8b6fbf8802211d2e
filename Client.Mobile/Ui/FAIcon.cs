namespace Client.Mobile.Ui
{
    /// <summary>
    /// Glyphs of the FontAwesome icon font (resource key FontAwesome). The font art is not
    /// shipped, so each glyph is a distinct private-use character.
    /// </summary>
    public static class FAIcon
    {
        public const string FAPrint = "\uf000";
        public const string FACalendar = "\uf001";
        public const string FAFileO = "\uf002";
        public const string FAHourglassHalf = "\uf003";
        public const string FAQuestionCircle = "\uf004";
        public const string FASignOut = "\uf005";
    }
}
