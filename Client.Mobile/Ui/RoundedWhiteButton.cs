using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A white button with rounded corners and a thin dark gray border.
    /// </summary>
    public class RoundedWhiteButton : Button
    {
        public RoundedWhiteButton()
        {
            BackgroundColor = Color.FromHex(Theme.HexWhite);
            TextColor = Color.FromHex(Theme.HexDarkGray);
            BorderColor = Color.FromHex(Theme.HexDarkGray);
            BorderWidth = 1;
            CornerRadius = 20;
            Padding = new Thickness(15, 5);
        }
    }
}
