using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// The app's colours, font sizes, spacing and icon files; views bind them as Ui.X.
    /// </summary>
    public class Theme
    {
        internal const string HexBlue = "#1E88E5";
        internal const string HexWhite = "#FFFFFF";
        internal const string HexBlack = "#000000";
        internal const string HexLightGray = "#F5F5F5";
        internal const string HexGray = "#BDBDBD";
        internal const string HexDarkGray = "#616161";
        internal const string HexDarkestGray = "#212121";

        public Color ColorBlue { get; } = Color.FromHex(HexBlue);
        public Color ColorWhite { get; } = Color.FromHex(HexWhite);
        public Color ColorBlack { get; } = Color.FromHex(HexBlack);
        public Color ColorLightGray { get; } = Color.FromHex(HexLightGray);
        public Color ColorGray { get; } = Color.FromHex(HexGray);
        public Color ColorDarkGray { get; } = Color.FromHex(HexDarkGray);
        public Color ColorDarkestGray { get; } = Color.FromHex(HexDarkestGray);

        /// <summary>
        /// The text on the dark gray list headers and navigation bars.
        /// </summary>
        public Color ListViewHeaderTextColor { get; } = Color.FromHex(HexWhite);

        public Color ListViewCellBackgroundColor { get; } = Color.FromHex(HexWhite);

        /// <summary>
        /// The icons of the dark gray action bar under a selection.
        /// </summary>
        public Color ActionMenuTextColor { get; } = Color.FromHex(HexWhite);

        /// <summary>
        /// The same colours as hex strings, for properties typed as string.
        /// </summary>
        public string ColorStringBlue => HexBlue;
        public string ColorStringWhite => HexWhite;
        public string ColorStringDarkGray => HexDarkGray;

        public double FontLarge => 18;
        public double FontSmall => 12;

        public Thickness Padding { get; } = new Thickness(10, 5);

        /// <summary>
        /// Image files of the platform's resources.
        /// </summary>
        public string IconAccount => "account.png";
        public string IconJobs => "jobs.png";
        public string IconQr => "qr.png";
        public string IconSearch => "search.png";
    }
}
