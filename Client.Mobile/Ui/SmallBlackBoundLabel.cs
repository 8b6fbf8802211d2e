using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A small black label for text bound from the view model.
    /// </summary>
    public class SmallBlackBoundLabel : Label
    {
        public SmallBlackBoundLabel()
        {
            FontSize = 12;
            TextColor = Color.FromHex(Theme.HexBlack);
        }
    }
}
