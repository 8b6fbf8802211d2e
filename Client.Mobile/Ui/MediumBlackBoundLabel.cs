using Xamarin.Forms;

namespace Client.Mobile.Ui
{
    /// <summary>
    /// A medium black label for text bound from the view model.
    /// </summary>
    public class MediumBlackBoundLabel : Label
    {
        public MediumBlackBoundLabel()
        {
            FontSize = 16;
            TextColor = Color.FromHex(Theme.HexBlack);
            VerticalTextAlignment = TextAlignment.Center;
        }
    }
}
