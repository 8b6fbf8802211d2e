using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A small black label for fixed text.
    /// </summary>
    public class SmallBlackLabel : Label
    {
        public SmallBlackLabel()
        {
            FontSize = 12;
            TextColor = Color.FromHex(Theme.HexBlack);
        }
    }
}
